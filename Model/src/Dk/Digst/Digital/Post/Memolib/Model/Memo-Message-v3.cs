namespace Dk.Digst.Digital.Post.Memolib.Model {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class MessageHeader {
        
        private string messageUUIDField;
        
        private string messageIDField;
        
        private bool replyField;
        
        private bool legalNotificationField;
        
        private System.DateTime doNotDeliverUntilDateField;
        
        private bool doNotDeliverUntilDateSpecifiedField;
        
        private System.DateTime replyByDateTimeField;
        
        private bool replyByDateTimeSpecifiedField;
        
        private Sender senderField;
        
        private Recipient recipientField;
        
        private ContentData contentDataField;
        
        private ForwardData forwardDataField;
        
        private ReplyData[] replyDataField;
        
        private string additionalNotificationField;
        
        /// <remarks/>
        public string messageUUID {
            get {
                return this.messageUUIDField;
            }
            set {
                this.messageUUIDField = value;
            }
        }
        
        /// <remarks/>
        public string messageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
            }
        }
        
        /// <remarks/>
        public bool reply {
            get {
                return this.replyField;
            }
            set {
                this.replyField = value;
            }
        }
        
        /// <remarks/>
        public bool legalNotification {
            get {
                return this.legalNotificationField;
            }
            set {
                this.legalNotificationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime doNotDeliverUntilDate {
            get {
                return this.doNotDeliverUntilDateField;
            }
            set {
                this.doNotDeliverUntilDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doNotDeliverUntilDateSpecified {
            get {
                return this.doNotDeliverUntilDateSpecifiedField;
            }
            set {
                this.doNotDeliverUntilDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime replyByDateTime {
            get {
                return this.replyByDateTimeField;
            }
            set {
                this.replyByDateTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool replyByDateTimeSpecified {
            get {
                return this.replyByDateTimeSpecifiedField;
            }
            set {
                this.replyByDateTimeSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        public Sender Sender {
            get {
                return this.senderField;
            }
            set {
                this.senderField = value;
            }
        }
        
        /// <remarks/>
        public Recipient Recipient {
            get {
                return this.recipientField;
            }
            set {
                this.recipientField = value;
            }
        }
        
        /// <remarks/>
        public ContentData ContentData {
            get {
                return this.contentDataField;
            }
            set {
                this.contentDataField = value;
            }
        }
        
        /// <remarks/>
        public ForwardData ForwardData {
            get {
                return this.forwardDataField;
            }
            set {
                this.forwardDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReplyData")]
        public ReplyData[] ReplyData {
            get {
                return this.replyDataField;
            }
            set {
                this.replyDataField = value;
            }
        }
        
        /// <remarks/>
        public string additionalNotification {
            get {
                return this.additionalNotificationField;
            }
            set {
                this.additionalNotificationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class Sender {
        
        private string senderIDField;
        
        private string idTypeField;
        
        private string labelField;
        
        private AttentionData attentionDataField;
        
        private ContactPoint contactPointField;
        
        /// <remarks/>
        public string senderID {
            get {
                return this.senderIDField;
            }
            set {
                this.senderIDField = value;
            }
        }
        
        /// <remarks/>
        public string idType {
            get {
                return this.idTypeField;
            }
            set {
                this.idTypeField = value;
            }
        }
        
        /// <remarks/>
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        public AttentionData AttentionData {
            get {
                return this.attentionDataField;
            }
            set {
                this.attentionDataField = value;
            }
        }
        
        /// <remarks/>
        public ContactPoint ContactPoint {
            get {
                return this.contactPointField;
            }
            set {
                this.contactPointField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class Recipient {
        
        private string recipientIDField;
        
        private string idTypeField;
        
        private string labelField;
        
        private AttentionData attentionDataField;
        
        private ContactPoint contactPointField;
        
        /// <remarks/>
        public string recipientID {
            get {
                return this.recipientIDField;
            }
            set {
                this.recipientIDField = value;
            }
        }
        
        /// <remarks/>
        public string idType {
            get {
                return this.idTypeField;
            }
            set {
                this.idTypeField = value;
            }
        }
        
        /// <remarks/>
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        public AttentionData AttentionData {
            get {
                return this.attentionDataField;
            }
            set {
                this.attentionDataField = value;
            }
        }
        
        /// <remarks/>
        public ContactPoint ContactPoint {
            get {
                return this.contactPointField;
            }
            set {
                this.contactPointField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class ContactPoint {
        
        private string contactPointIDField;
        
        private string labelField;
        
        private string contactGroupField;
        
        /// <remarks/>
        public string contactPointID {
            get {
                return this.contactPointIDField;
            }
            set {
                this.contactPointIDField = value;
            }
        }
        
        /// <remarks/>
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        public string contactGroup {
            get {
                return this.contactGroupField;
            }
            set {
                this.contactGroupField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class ReplyData {
        
        private string messageIDField;
        
        private string messageUUIDField;
        
        private string replyUUIDField;
        
        private string senderIDField;
        
        private string recipientIDField;
        
        private string caseIDField;
        
        private string contactPointIDField;
        
        private string generatingSystemIDField;
        
        private string commentField;
        
        private AdditionalReplyData[] additionalReplyDataField;
        
        /// <remarks/>
        public string messageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
            }
        }
        
        /// <remarks/>
        public string messageUUID {
            get {
                return this.messageUUIDField;
            }
            set {
                this.messageUUIDField = value;
            }
        }
        
        /// <remarks/>
        public string replyUUID {
            get {
                return this.replyUUIDField;
            }
            set {
                this.replyUUIDField = value;
            }
        }
        
        /// <remarks/>
        public string senderID {
            get {
                return this.senderIDField;
            }
            set {
                this.senderIDField = value;
            }
        }
        
        /// <remarks/>
        public string recipientID {
            get {
                return this.recipientIDField;
            }
            set {
                this.recipientIDField = value;
            }
        }
        
        /// <remarks/>
        public string caseID {
            get {
                return this.caseIDField;
            }
            set {
                this.caseIDField = value;
            }
        }
        
        /// <remarks/>
        public string contactPointID {
            get {
                return this.contactPointIDField;
            }
            set {
                this.contactPointIDField = value;
            }
        }
        
        /// <remarks/>
        public string generatingSystemID {
            get {
                return this.generatingSystemIDField;
            }
            set {
                this.generatingSystemIDField = value;
            }
        }
        
        /// <remarks/>
        public string comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AdditionalReplyData")]
        public AdditionalReplyData[] AdditionalReplyData {
            get {
                return this.additionalReplyDataField;
            }
            set {
                this.additionalReplyDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class AdditionalReplyData {
        
        private string labelField;
        
        private string valueField;
        
        /// <remarks/>
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class AttentionData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class ContentData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://DigitalPost.dk/MeMo-1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://DigitalPost.dk/MeMo-1", IsNullable=false)]
    public partial class ForwardData {
    }
}
