using Dk.Digst.Digital.Post.Memolib.Model;
using System.Collections.Generic;

namespace Model.NgDP
{
    /// <summary>
    /// Digital post message header with its recipients and the chosen main document.
    /// </summary>
    public class NgDpMessageHeaderInfo
    {
        public MessageHeader MessageHeader { get; set; }
        public List<NgDpRecipient> Recipients { get; set; }
        public string MainDocumentFile { get; set; }
    }

    /// <summary>
    /// One recipient of a digital post message.
    /// </summary>
    public class NgDpRecipient
    {
        /// <summary>
        /// Generated Guid, one per recipient
        /// </summary>
        public string MessageUuid { get; set; }
        public Recipient Recipient { get; set; }
        /// <summary>
        /// SMS notification text, null when none is sent
        /// </summary>
        public string Notification { get; set; }
    }
}
