namespace Model
{
    /// <summary>
    /// Saved window geometry and tab, with the virtual screen size it was saved under.
    /// </summary>
    public class ViewInfo
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// The window state as an int.
        /// </summary>
        public int State { get; set; }
        public int VirtualScreenWidth { get; set; }
        public int VirtualScreenHeight { get; set; }
        public bool NgDpTabSelected { get; set; }
        public bool MitdkTabSelected { get; set; }
    }

    /// <summary>
    /// e-Boks header: the attachment chosen as main document.
    /// </summary>
    public class EboksHeaderInfo
    {
        public string MainDocumentFile { get; set; }
    }

    /// <summary>
    /// Body of the mail details call: who sends the mail, its subject and its recipients.
    /// </summary>
    public class MailDetailsDto
    {
        public string Sender { get; set; }
        public string Subject { get; set; }
        public System.Collections.Generic.List<string> Recipients { get; set; }
    }
}
