// Stand-in for the DAN dive-upload web service (ApiControllerService, urn:ApiControllerwsdl), reached as the HTTP proxy.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

/// <summary>
/// Usage: DanService PORT DIR. The program reaches it with http_proxy=http://127.0.0.1:PORT, so each request
/// (one a connection) carries the service's absolute URL and host name; that is why it listens with plain TCP on
/// 127.0.0.1 (Mono's HttpListener takes other host names only on 0.0.0.0). A GET (the client's redirect probe)
/// gets a plain 200; an uploadDive call is stored as DIR/dive-NNN.xml (the call with its multi-ref parts resolved
/// in place, without the password) and answered with "OK computercode: n samples, max depth d".
/// </summary>
public static class DanService
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    public static void Main(string[] args)
    {
        string dir = args[1];
        Directory.CreateDirectory(dir);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("DAN stand-in on http://127.0.0.1:" + args[0] + "/, dives in " + dir);
        while (true)
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                string head = "";
                int c;
                while (!head.EndsWith("\r\n\r\n") && (c = stream.ReadByte()) >= 0)
                    head += (char)c;
                Match length = Regex.Match(head, @"Content-Length: *(\d+)", RegexOptions.IgnoreCase);
                byte[] body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                for (int read = 0; read < body.Length; )
                    read += stream.Read(body, read, body.Length - read);
                byte[] answer = Encoding.UTF8.GetBytes(head.StartsWith("POST") ? Upload(new MemoryStream(body), dir) : "");
                byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                    + answer.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(answer, 0, answer.Length);
            }
    }

    /// <summary>
    /// Stores the uploadDive call of the SOAP envelope and returns the SOAP response.
    /// </summary>
    static string Upload(Stream request, string dir)
    {
        XElement body = XDocument.Load(request).Root.Element(Soap + "Body");
        XElement call = Resolve(body.Elements().First(), body);
        call.Descendants("dan_password").Remove();
        string file = Path.Combine(dir, "dive-" + (Directory.GetFiles(dir).Length + 1).ToString("D3") + ".xml");
        call.Save(file);
        XElement dive = call.Element("dive");
        float[] depths = dive.Element("profile").Elements()
            .Select(p => float.Parse(p.Element("depth").Value, CultureInfo.InvariantCulture)).ToArray();
        string result = "OK " + dive.Element("computercode").Value + ": " + depths.Length + " samples, max depth "
            + (depths.Length > 0 ? depths.Max() : 0).ToString(CultureInfo.InvariantCulture);
        Console.WriteLine(file + ": " + result);
        return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XElement(Soap + "Body", new XElement(XName.Get("uploadDiveResponse", "urn:ApiControllerwsdl"),
                new XElement("return", result))))).ToString();
    }

    /// <summary>
    /// A plain copy of the element (local names, no attributes) with each href="#id" replaced by the body
    /// part of that id.
    /// </summary>
    static XElement Resolve(XElement element, XElement body)
    {
        string href = (string)element.Attribute("href");
        XElement source = href == null ? element
            : body.Elements().First(e => (string)e.Attribute("id") == href.Substring(1));
        XElement copy = new XElement(element.Name.LocalName);
        if (source.HasElements)
            copy.Add(source.Elements().Select(e => Resolve(e, body)));
        else
            copy.Value = source.Value;
        return copy;
    }
}
