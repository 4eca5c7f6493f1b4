/*
 * Resolves a redirect on the service URL once, before the first SOAP call. The first GetWebRequest
 * call probes Url without following redirects, replaces Url with the target of a 301, 302 or 307
 * reply, and builds the request from Url; later calls use the given URI as is.
 */
using System;
using System.Web.Services.Protocols;
using System.Net;

public class SoapHttpClientProtocolWithRedirect : SoapHttpClientProtocol
{
    #region Private Variables
    bool _redirectFixed;
    #endregion

    #region Constructors
    public SoapHttpClientProtocolWithRedirect()
    {
    }
    #endregion

    #region Protected Methods
    protected override WebRequest GetWebRequest(Uri uri)
    {
        if (!_redirectFixed)
        {
            FixRedirect(new Uri(this.Url));
            // Set even when no redirect came back, so later requests skip the probe.
            _redirectFixed = true;
            return base.GetWebRequest(new Uri(this.Url));

        }
        return base.GetWebRequest(uri);
    }
    #endregion

    private void FixRedirect(Uri uri)
    {
        //Do a discovery on the Url to get the redirected Url
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
        req.CookieContainer = new CookieContainer(); //in case response requires a cookie...
        req.AllowAutoRedirect = false; //first get the redirect url
        HttpWebResponse oResponse = (HttpWebResponse)req.GetResponse();

        switch (oResponse.StatusCode)
        {
           case HttpStatusCode.Redirect:
           case HttpStatusCode.RedirectKeepVerb:
           case HttpStatusCode.Moved:
              this.Url = (new Uri(uri, oResponse.Headers["Location"])).ToString();
              break;
        }
        oResponse.Close();
        return;
    }
}
