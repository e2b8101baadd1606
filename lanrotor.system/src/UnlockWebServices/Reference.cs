namespace LANROTOR.UnlockWebServices {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UnlockServices2Soap", Namespace="http://203.0.113.10/services/2.0")]
    public partial class UnlockServices2 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CheckEditionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProductKeyOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public UnlockServices2() {
            this.Url = global::LANROTOR.Properties.Settings.Default.lanrotor_system_UnlockWebServices_UnlockServices2;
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
        public event CheckEditionCompletedEventHandler CheckEditionCompleted;

        /// <remarks/>
        public event GetProductKeyCompletedEventHandler GetProductKeyCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://203.0.113.10/services/2.0/CheckEdition", RequestNamespace="http://203.0.113.10/services/2.0", ResponseNamespace="http://203.0.113.10/services/2.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckEdition([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string customerNumber, out LANROTOREdition2 edition, out string liturgyLicense, out string hymnLicense) {
            object[] results = this.Invoke("CheckEdition", new object[] {
                        customerNumber});
            edition = ((LANROTOREdition2)(results[1]));
            liturgyLicense = ((string)(results[2]));
            hymnLicense = ((string)(results[3]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CheckEditionAsync(string customerNumber) {
            this.CheckEditionAsync(customerNumber, null);
        }
        
        /// <remarks/>
        public void CheckEditionAsync(string customerNumber, object userState) {
            if ((this.CheckEditionOperationCompleted == null)) {
                this.CheckEditionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckEditionOperationCompleted);
            }
            this.InvokeAsync("CheckEdition", new object[] {
                        customerNumber}, this.CheckEditionOperationCompleted, userState);
        }
        
        private void OnCheckEditionOperationCompleted(object arg) {
            if ((this.CheckEditionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckEditionCompleted(this, new CheckEditionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://203.0.113.10/services/2.0/GetProductKey", RequestNamespace="http://203.0.113.10/services/2.0", ResponseNamespace="http://203.0.113.10/services/2.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetProductKey([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string licenseNumber, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out string code) {
            object[] results = this.Invoke("GetProductKey", new object[] {
                        licenseNumber});
            code = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetProductKeyAsync(string licenseNumber) {
            this.GetProductKeyAsync(licenseNumber, null);
        }
        
        /// <remarks/>
        public void GetProductKeyAsync(string licenseNumber, object userState) {
            if ((this.GetProductKeyOperationCompleted == null)) {
                this.GetProductKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProductKeyOperationCompleted);
            }
            this.InvokeAsync("GetProductKey", new object[] {
                        licenseNumber}, this.GetProductKeyOperationCompleted, userState);
        }
        
        private void OnGetProductKeyOperationCompleted(object arg) {
            if ((this.GetProductKeyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProductKeyCompleted(this, new GetProductKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CheckEditionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CheckEditionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
        
        /// <remarks/>
        public LANROTOREdition2 edition {
            get {
                this.RaiseExceptionIfNecessary();
                return ((LANROTOREdition2)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public string liturgyLicense {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
        
        /// <remarks/>
        public string hymnLicense {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[3]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetProductKeyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetProductKeyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
        
        /// <remarks/>
        public string code {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
}
