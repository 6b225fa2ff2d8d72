/*
 * Defines two contact query bodies: ContactXmlQuery writes its contact by hand, while ContactQuery
 * relies on XmlSerializer attributes.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets {
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    internal class ContactXmlQuery : IQQuery {

        private const string ContactNS = "contact";

        public MediaAction action;

        [XmlIgnoreAttribute()]
        private App.Sms.Contact item;

        public ContactXmlQuery(MediaAction action, App.Sms.Contact item) : base(App.Sms.EmbeddedStrings.DecodeString(1747)) {
            this.action = action;
            this.item = item;
        }

        /// <summary>
        /// base.Save writes the query's own content first, then the Contact appends its XML to the
        /// same node; item is private and XmlIgnore, so this is the only place it is written.
        /// </summary>
        public override void Save(System.Xml.XmlElement node) {
            base.Save(node);
            item.WriteXml(node);
        }
    }

    internal class ContactQuery : IQQuery {
        
        private const string ContactNS = "contact";
        
        public MediaAction action;
        
        [XmlElementAttribute("contact")]
        public ContactResponse.ContactNode item;

        /// <summary>
        /// Paged form with no contact, so item stays null and no contact element is written.
        /// </summary>
        public ContactQuery(MediaAction action, int pageSize):
                base(App.Sms.EmbeddedStrings.DecodeString(1747), pageSize) {
            this.action = action;
        }

        public ContactQuery(MediaAction action, ContactResponse.ContactNode item):
                base(App.Sms.EmbeddedStrings.DecodeString(1747)) {
            this.action = action;
            this.item = item;
        }
    }
}
