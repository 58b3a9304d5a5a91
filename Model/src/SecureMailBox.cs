using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// A mailbox the user may send secure mail from, with the e-Boks material types it may use.
    /// </summary>
    public class SecureMailBox
    {
        public string MailAddress { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True for the user's own mailbox, false for a shared function mailbox.
        /// </summary>
        public bool OwnMailBox { get; set; }
        /// <summary>
        /// Hidden mailboxes are left out of the choice when there is more than one.
        /// </summary>
        public bool Hidden { get; set; }
        public List<EboksMaterialType> EboksMaterialTypes { get; set; } = new List<EboksMaterialType>();
    }

    /// <summary>
    /// e-Boks material type, usable for CPR and/or CVR recipients; ordered by Order, then Name.
    /// </summary>
    public class EboksMaterialType
    {
        public string Name { get; set; }
        public bool Cpr { get; set; }
        public bool Cvr { get; set; }
        /// <summary>
        /// Null sorts after every ordered type.
        /// </summary>
        public int? Order { get; set; }
    }

    /// <summary>
    /// Reply of the mailbox info call: the mailboxes the user may send from.
    /// </summary>
    public class SecureMailBoxInfo
    {
        public List<SecureMailBox> MailBoxes { get; set; }
    }
}
