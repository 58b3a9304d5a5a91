using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// What is known of one recipient address, as seen from the sending mailbox.
    /// </summary>
    public class MailInfo
    {
        public string MailAddress { get; set; }
        public bool IsInternalDomain { get; set; }
        public bool IsEboks { get; set; }
        public EboksInfo EboksInfo { get; set; }
        /// <summary>
        /// True when an administrator has approved the address beforehand; null counts as false.
        /// </summary>
        public bool? IsMailGuardWhitelisted { get; set; }
        /// <summary>
        /// The secure ways the address can be reached by, as named by the server, for example
        /// "SecureMail" or "TLS".
        /// </summary>
        public List<string> SecureTypes { get; set; } = new List<string>();

        /// <summary>
        /// Text shown after "validated", for example " (SecureMail, TLS)"; empty with no types.
        /// </summary>
        public string SupportedTypes()
        {
            return SecureTypes == null || SecureTypes.Count == 0 ? string.Empty : " (" + string.Join(", ", SecureTypes) + ")";
        }

        /// <summary>
        /// True when an external, non e-Boks address has no secure way above TLS.
        /// </summary>
        public bool TlsOrLower()
        {
            return !IsInternalDomain && !IsEboks && (SecureTypes ?? new List<string>()).All(t => t.Equals("TLS", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// e-Boks answer for an address: the owner's name, or why it may not receive.
    /// </summary>
    public class EboksInfo
    {
        public string Name { get; set; }
        public string ReasonForNotAllowed { get; set; }
    }
}
