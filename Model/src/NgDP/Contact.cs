using Model.Mitdk;
using Newtonsoft.Json;

namespace Model.NgDP
{
    /// <summary>
    /// Digital post contact lookup response; the subscriptions have the same shape as mit.dk's.
    /// </summary>
    public class Contact
    {
        [JsonProperty("cprNumber")]
        public string CprNumber { get; set; }

        /// <summary>
        /// Information regarding why the profile is not active.
        /// </summary>
        [JsonProperty("infoOnError")]
        public string InfoOnError { get; set; }

        [JsonProperty("mailboxSubscription")]
        public MitdkMailboxSubscription MailboxSubscription { get; set; }

        /// <summary>
        /// Null when the contact has no SMS notification subscription.
        /// </summary>
        [JsonProperty("nemSmsSubscription")]
        public MitdkNemSmsSubscription NemSmsSubscription { get; set; }
    }
}
