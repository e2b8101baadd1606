namespace RENVATRA.UpdateWebServices {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <summary>
    /// The update web service. Its address is the renvatra_globals_UpdateWebServices_UpdateServices2
    /// setting, which the program's .config file can set.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateServices2Soap", Namespace="http://203.0.113.10/services/2.0")]
    public partial class UpdateServices2 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public UpdateServices2() {
            this.Url = global::RENVATRA.Properties.Settings.Default.renvatra_globals_UpdateWebServices_UpdateServices2;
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
        
        /// <summary>
        /// Sends the requests (one per installed application and database) and receives the
        /// updates that apply to them; false with errorMessage set when the server cannot answer.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://203.0.113.10/services/2.0/TryRequestingUpdates2", RequestNamespace="http://203.0.113.10/services/2.0", ResponseNamespace="http://203.0.113.10/services/2.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool TryRequestingUpdates2(UpdateRequest2[] requests, ref string errorMessage, ref Update2[] updates) {
            object[] results = this.Invoke("TryRequestingUpdates2", new object[] {
                        requests,
                        errorMessage,
                        updates});
            errorMessage = ((string)(results[1]));
            updates = ((Update2[])(results[2]));
            return ((bool)(results[0]));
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
    /// What one update request asks for: an application update for an installed version, or a
    /// data migration for a database in a given state.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://203.0.113.10/services/2.0")]
    public enum UpdateType2 {
        
        /// <remarks/>
        ApplicationUpdate,
        
        /// <remarks/>
        DataMigration,
    }
    
    /// <summary>
    /// One request: the application, its installed version (packed as AppUtilities.TryParsingVersion
    /// packs it), the customer, the update path (0 internal, 1 beta, 2 release) and, for a data
    /// migration, the database and its state.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://203.0.113.10/services/2.0")]
    public partial class UpdateRequest2 {
        
        /// <remarks/>
        public UpdateType2 type;
        
        /// <remarks/>
        public string application;
        
        /// <remarks/>
        public string customerNumber;
        
        /// <remarks/>
        public int path;
        
        /// <remarks/>
        public int version;
        
        /// <remarks/>
        public string database;
        
        /// <remarks/>
        public long state;
    }
    
    /// <summary>
    /// One available update: the request it answers, its version (application updates) or state
    /// (data migrations), its size in bytes, its notes and where to download it.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://203.0.113.10/services/2.0")]
    public partial class Update2 {
        
        /// <remarks/>
        public UpdateRequest2 request;
        
        /// <remarks/>
        public int version;
        
        /// <remarks/>
        public long state;
        
        /// <remarks/>
        public long size;
        
        /// <remarks/>
        public string notes;
        
        /// <remarks/>
        public string url;
    }
}
