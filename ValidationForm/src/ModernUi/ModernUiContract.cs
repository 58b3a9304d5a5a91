/*
 * Defines the JSON contract between host windows and an HTML/JS shell: state snapshots for the
 * main window and the external-recipient approval surface, a submit result, one shared serializer
 * and the host interface. A host names its surface and hands out a snapshot through GetState. It
 * answers shell calls through Invoke, which takes a method name and a JObject of parameters.
 * RequestClose takes the DialogResult to close with, and DialogResult and IsClosed expose that
 * outcome. Each snapshot's Surface string tells the shell which surface it describes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace ValidationForm.ModernUi
{
    /// <summary>
    /// Snapshot of MainWindow's state, serialised to JSON for the HTML/JS shell.
    /// </summary>
    public sealed class MainWindowStateDto
    {
        /// <summary>
        /// Defaults to the surface name, so a serialized snapshot identifies itself even when the
        /// host never sets it.
        /// </summary>
        public string Surface { get; set; } = "MainWindow";
        public string Version { get; set; }
        public string Subject { get; set; }
        public string Title { get; set; }
        public bool Loading { get; set; } = false;
        public string LoadingLabel { get; set; }

        public bool SenderSelectionEnabled { get; set; }
        public string SelectedSenderMailAddress { get; set; }
        public IList<SecureMailboxDto> Senders { get; set; } = new List<SecureMailboxDto>();

        public bool EboksVisible { get; set; }
        public bool DigitalPostVisible { get; set; }
        public bool NgDpVisible { get; set; }
        public bool MitdkVisible { get; set; }
        public bool AddressbookVisible { get; set; }
        public bool AddressbookEnabled { get; set; }
        public bool RequestEboksSignatureVisible { get; set; }
        public bool SupportMainDocument { get; set; }
        public string SelectedMainDocument { get; set; }

        public IList<RecipientDto> RecipientsSm { get; set; } = new List<RecipientDto>();
        public IList<RecipientDto> RecipientsDp { get; set; } = new List<RecipientDto>();
        public IList<string> MainDocumentList { get; set; } = new List<string>();
        public bool ExternalRecipientsRequireApproval { get; set; }
        public bool ExternalRecipientsAllowApprovalOfAll { get; set; }
        public bool ExternalRecipientsTlsRemoveAll { get; set; }
        public bool ValidateSmEnabled { get; set; }

        public bool NgDpTabConfigured { get; set; }
        public bool MitdkTabConfigured { get; set; }
        public bool EboksTabConfigured { get; set; }

        public bool SecureMailToggleVisible { get; set; }
        public bool SecureMailToggleLocked { get; set; }
        /// <summary>
        /// Defaults to true, so a snapshot built without setting it reports secure mail as active.
        /// </summary>
        public bool SecureMailActive { get; set; } = true;

        public bool RmsEncryptionBannerVisible { get; set; }
        public string RmsEncryptionMessage { get; set; }

        public bool RecipientEditingEnabled { get; set; }
        public bool RecipientTypeaheadEnabled { get; set; }

        /// <summary>
        /// CamelCasePropertyNamesContractResolver camel-cases dictionary keys too, so a key
        /// "OkButton" reaches the shell as "okButton".
        /// </summary>
        public IDictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Snapshot for the "Venlig opmærksomgørelse" approval surface.
    /// </summary>
    public sealed class ApproveExternalStateDto
    {
        public string Surface { get; set; } = "ApproveExternalRecipients";
        public bool ExternalRecipientsAllowApprovalOfAll { get; set; }
        public bool ExternalRecipientsTlsRemoveAll { get; set; }
        public bool RmsEncryptionBannerVisible { get; set; }
        public string RmsEncryptionMessage { get; set; }
        public IList<RecipientDto> Addresses { get; set; } = new List<RecipientDto>();
        /// <summary>
        /// Defaults to true here, whereas MainWindowStateDto leaves it false unless set.
        /// </summary>
        public bool RecipientEditingEnabled { get; set; } = true;
        public IDictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Result returned to the host when "submit" is invoked; lets the host close itself with the
    /// correct <see cref="DialogResult"/>.
    /// </summary>
    public sealed class SubmitResultDto
    {
        public bool Success { get; set; }
        /// <summary>
        /// Held as a string rather than the DialogResult enum of this namespace.
        /// </summary>
        public string DialogResult { get; set; }
        public string ErrorMessage { get; set; }
    }

    internal static class ModernUiJson
    {
        /// <summary>
        /// NullValueHandling.Ignore drops null properties, so an unset Version or
        /// RmsEncryptionMessage is omitted from the JSON instead of being sent as null; property
        /// names come out camel-cased, e.g. SelectedSenderMailAddress becomes
        /// selectedSenderMailAddress.
        /// </summary>
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        });
    }

    public interface IModernUiHost
    {
        string SurfaceName { get; }
        string WindowTitle { get; }
        object GetState();
        /// <summary>
        /// method names the shell call, parameters carries its arguments, and the returned object
        /// is the reply.
        /// </summary>
        object Invoke(string method, JObject parameters);
        DialogResult DialogResult { get; }
        bool IsClosed { get; }
        void RequestClose(DialogResult result);
    }
}
