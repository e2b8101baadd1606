namespace LANROTOR.UnlockWebServices {
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://203.0.113.10/services/2.0")]
    public enum LANROTOREdition2 {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Home,
        
        /// <remarks/>
        Congregation,
        
        /// <remarks/>
        Chaplain,
        
        /// <remarks/>
        Demo,
    }
}
