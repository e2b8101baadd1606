namespace LANROTOR.HymnLicenseWebServices {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <summary>
    /// Client of the hymn licence web service, to which the program reports the hymns used under
    /// the hymn licence. Its address is the setting
    /// lanrotor_HymnLicenseWebServices_HymnLicenseServices (Properties/Settings.Designer.cs, which
    /// the application's .config file may override).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HymnLicenseServicesSoap", Namespace="http://203.0.113.10/services/2.0")]
    public partial class HymnLicenseServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ReportUsageOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public HymnLicenseServices() {
            this.Url = global::LANROTOR.Properties.Settings.Default.lanrotor_HymnLicenseWebServices_HymnLicenseServices;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event ReportUsageCompletedEventHandler ReportUsageCompleted;

        /// <summary>
        /// Sends the used packages of one customer; returns null when the server accepted them,
        /// otherwise the server's error text.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://203.0.113.10/services/2.0/ReportUsage", RequestNamespace="http://203.0.113.10/services/2.0", ResponseNamespace="http://203.0.113.10/services/2.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReportUsage([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string customerNumber, UsedPackage2[] usedPackages) {
            object[] results = this.Invoke("ReportUsage", new object[] {
                        customerNumber,
                        usedPackages});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ReportUsageAsync(string customerNumber, UsedPackage2[] usedPackages) {
            this.ReportUsageAsync(customerNumber, usedPackages, null);
        }
        
        /// <remarks/>
        public void ReportUsageAsync(string customerNumber, UsedPackage2[] usedPackages, object userState) {
            if ((this.ReportUsageOperationCompleted == null)) {
                this.ReportUsageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReportUsageOperationCompleted);
            }
            this.InvokeAsync("ReportUsage", new object[] {
                        customerNumber,
                        usedPackages}, this.ReportUsageOperationCompleted, userState);
        }
        
        private void OnReportUsageOperationCompleted(object arg) {
            if ((this.ReportUsageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReportUsageCompleted(this, new ReportUsageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// One use of a hymn under the hymn licence, as the service takes it.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://203.0.113.10/services/2.0")]
    public partial class UsedPackage2 {
        
        /// <remarks/>
        public System.Guid packageID;
        
        /// <remarks/>
        public int hymnNumber;
        
        /// <remarks/>
        public string contentName;
        
        /// <remarks/>
        public System.DateTime dateUsed;
        
        /// <remarks/>
        public string format;
        
        /// <remarks/>
        public int attendanceBracket;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ReportUsageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ReportUsageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
