/*
 * Picks the sending mailbox for the minimal GUI from the safe senders. When a NgDp or Mitdk header
 * already exists, the choice must come down to exactly one mailbox, otherwise only an error is
 * returned. Without such a header, it tries a fixed chain of fallbacks, each used only when the
 * earlier steps matched nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Logic
{
    public static class MinimalGuiSenderSelector
    {
        /// <summary>
        /// Returned in DisplayError whenever a header is present and the candidates are not exactly
        /// one mailbox.
        /// </summary>
        public const string ErrorDigitalPostRequiresSpecificMailbox = "En afsendelse af en Digital Post besked via minimal GUI kræver at der er valgt en specifik funktions postkasse ved afsendelse!";

        public static MinimalGuiSenderSelectionResult SelectSender(
            List<SecureMailBox> safeSenders,
            bool hasExistingNgDpHeader,
            bool hasExistingMitdkHeader,
            bool ngDpAllowedViaAllMailboxes,
            bool rmsEncryptionActive,
            string from,
            string ownConfiguredMailbox,
            string defaultSelectedMailbox)
        {
            var result = new MinimalGuiSenderSelectionResult();
            List<SecureMailBox> selectedSenders = new List<SecureMailBox>();

            if (hasExistingNgDpHeader || hasExistingMitdkHeader)
            {
                // With a Mitdk header only, ngDpAllowedViaAllMailboxes is ignored and every safe
                // sender counts; the list assigned is the caller's own list, not a copy.
                if (hasExistingNgDpHeader && ngDpAllowedViaAllMailboxes)
                {
                    selectedSenders = safeSenders.Where(r => r.MailAddress.Equals(from, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }
                else
                {
                    selectedSenders = safeSenders;
                }

                // Zero matches and several matches both fail; on failure SelectedSenders is left
                // at whatever the result object defaults to.
                if (selectedSenders.Count != 1)
                {
                    result.DisplayError = ErrorDigitalPostRequiresSpecificMailbox;
                    return result;
                }
            }
            else
            {
                if (rmsEncryptionActive)
                {
                    // At most one own mailbox, the first in list order.
                    selectedSenders = safeSenders.Where(r => r.OwnMailBox).Take(1).ToList();
                }

                // Example: from and ownConfiguredMailbox are both own@x and defaultSelectedMailbox
                // is team@x, so team@x is chosen if it is among the safe senders.
                if (!selectedSenders.Any() &&
                    from.Equals(ownConfiguredMailbox, StringComparison.InvariantCultureIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(defaultSelectedMailbox))
                {
                    selectedSenders = safeSenders.Where(r => r.MailAddress.Equals(defaultSelectedMailbox, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }

                if (!selectedSenders.Any())
                {
                    selectedSenders = safeSenders.Where(r => r.MailAddress.Equals(from, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }

                if (!selectedSenders.Any())
                {
                    // Last resort: the alphabetically first Name; with no safe senders at all the
                    // result is an empty list.
                    selectedSenders = safeSenders.OrderBy(s => s.Name).Take(1).ToList();
                }
            }

            result.SelectedSenders = selectedSenders;
            return result;
        }
    }
}
