namespace Dk.Digst.Digital.Post.Memolib.Model {

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IncludeInSchema=false)]
    public enum ItemsChoiceType {
        
        /// <remarks/>
        EntryPoint,
        
        /// <remarks/>
        Reservation,
        
        /// <remarks/>
        endDateTime,
        
        /// <remarks/>
        startDateTime,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://data.gov.dk/model/dataTypes/")]
    public enum memoMessageType {
        
        /// <remarks/>
        DIGITALPOST,
        
        /// <remarks/>
        NEMSMS,
    }
}
