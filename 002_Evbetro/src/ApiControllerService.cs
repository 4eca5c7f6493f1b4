/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="ApiControllerBinding", Namespace="urn:ApiControllerwsdl")]
[System.Xml.Serialization.SoapIncludeAttribute(typeof(Profile))]
[System.Xml.Serialization.SoapIncludeAttribute(typeof(GasSwitch))]
public class ApiControllerService : SoapHttpClientProtocolWithRedirect {
    
    private System.Threading.SendOrPostCallback uploadDiveOperationCompleted;
    
    public ApiControllerService() {
        this.Url = "http://diversafetyguardian.org/api/divecomputers?ws=1";
    }
    
    /// <remarks/>
    public event uploadDiveCompletedEventHandler uploadDiveCompleted;
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:ApiControllerwsdl#uploadDive", RequestNamespace="urn:ApiControllerwsdl", ResponseNamespace="urn:ApiControllerwsdl")]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public string uploadDive(DanUser user, string token, Dive dive, int test) {
        object[] results = this.Invoke("uploadDive", new object[] {
                    user,
                    token,
                    dive,
                    test});
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginuploadDive(DanUser user, string token, Dive dive, int test, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("uploadDive", new object[] {
                    user,
                    token,
                    dive,
                    test}, callback, asyncState);
    }
    
    /// <remarks/>
    public string EnduploadDive(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public void uploadDiveAsync(DanUser user, string token, Dive dive, int test) {
        this.uploadDiveAsync(user, token, dive, test, null);
    }
    
    /// <remarks/>
    public void uploadDiveAsync(DanUser user, string token, Dive dive, int test, object userState) {
        if ((this.uploadDiveOperationCompleted == null)) {
            this.uploadDiveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadDiveOperationCompleted);
        }
        this.InvokeAsync("uploadDive", new object[] {
                    user,
                    token,
                    dive,
                    test}, this.uploadDiveOperationCompleted, userState);
    }
    
    private void OnuploadDiveOperationCompleted(object arg) {
        if ((this.uploadDiveCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.uploadDiveCompleted(this, new uploadDiveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:ApiControllerwsdl")]
public class DanUser {
    private string dan_idField;
    private string dan_passwordField;
    
    public string dan_id {
        get {
            return this.dan_idField;
        }
        set {
            this.dan_idField = value;
        }
    }
    
    public string dan_password {
        get {
            return this.dan_passwordField;
        }
        set {
            this.dan_passwordField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:ApiControllerwsdl")]
public class Profile {
    private int timeField;
    private float depthField;
    private float temperatureField;
    private int gasswitch_idField;
    private int tank_pressureField;
    private float ppo2Field;
    private float ppheField;
    
    public int time {
        get {
            return this.timeField;
        }
        set {
            this.timeField = value;
        }
    }
    
    public float depth {
        get {
            return this.depthField;
        }
        set {
            this.depthField = value;
        }
    }
    
    public float temperature {
        get {
            return this.temperatureField;
        }
        set {
            this.temperatureField = value;
        }
    }
    
    public int gasswitch_id {
        get {
            return this.gasswitch_idField;
        }
        set {
            this.gasswitch_idField = value;
        }
    }
    
    public int tank_pressure {
        get {
            return this.tank_pressureField;
        }
        set {
            this.tank_pressureField = value;
        }
    }
    
    public float ppo2 {
        get {
            return this.ppo2Field;
        }
        set {
            this.ppo2Field = value;
        }
    }
    
    public float pphe {
        get {
            return this.ppheField;
        }
        set {
            this.ppheField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:ApiControllerwsdl")]
public class GasSwitch {
    private int idField;
    private int o2Field;
    private int heField;
    private int volumeField;
    
    public int id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    public int o2 {
        get {
            return this.o2Field;
        }
        set {
            this.o2Field = value;
        }
    }
    
    public int he {
        get {
            return this.heField;
        }
        set {
            this.heField = value;
        }
    }
    
    public int volume {
        get {
            return this.volumeField;
        }
        set {
            this.volumeField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:ApiControllerwsdl")]
public class Dive {
    private string computercodeField;
    private string softwarecodeField;
    private string startimeField;
    private int divetypeField;
    private int apneaField;
    private GasSwitch[] gasswitchesField;
    private Profile[] profileField;
    
    public string computercode {
        get {
            return this.computercodeField;
        }
        set {
            this.computercodeField = value;
        }
    }
    
    public string softwarecode {
        get {
            return this.softwarecodeField;
        }
        set {
            this.softwarecodeField = value;
        }
    }
    
    public string startime {
        get {
            return this.startimeField;
        }
        set {
            this.startimeField = value;
        }
    }
    
    public int divetype {
        get {
            return this.divetypeField;
        }
        set {
            this.divetypeField = value;
        }
    }
    
    public int apnea {
        get {
            return this.apneaField;
        }
        set {
            this.apneaField = value;
        }
    }
    
    public GasSwitch[] gasswitches {
        get {
            return this.gasswitchesField;
        }
        set {
            this.gasswitchesField = value;
        }
    }
    
    public Profile[] profile {
        get {
            return this.profileField;
        }
        set {
            this.profileField = value;
        }
    }
}
