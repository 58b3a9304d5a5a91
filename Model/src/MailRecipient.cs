namespace Model
{
    /// <summary>
    /// A known recipient, from the address book or as a typeahead candidate.
    /// </summary>
    public class MailRecipient
    {
        public string Name { get; set; }
        public string MailAddress { get; set; }
    }

    /// <summary>
    /// One typeahead suggestion, built by RecipientSuggestionBuilder.
    /// </summary>
    public class AddressSuggestion
    {
        public string Name { get; set; }
        public string MailAddress { get; set; }
    }
}
