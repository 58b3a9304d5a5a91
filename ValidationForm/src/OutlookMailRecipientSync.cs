/*
 * Adapts a delegate to IOutlookRecipientSync: SyncRecipients hands the recipient list, unchanged,
 * to the non-null action supplied at construction.
 */
using System;
using System.Collections.Generic;
using Model;

namespace ValidationForm
{
    public sealed class OutlookMailRecipientSync : IOutlookRecipientSync
    {
        private readonly Action<IReadOnlyList<Tuple<string, MailAddressType, MailInfo>>> _sync;

        public OutlookMailRecipientSync(Action<IReadOnlyList<Tuple<string, MailAddressType, MailInfo>>> sync)
        {
            _sync = sync ?? throw new ArgumentNullException(nameof(sync));
        }

        public void SyncRecipients(IReadOnlyList<Tuple<string, MailAddressType, MailInfo>> recipients)
        {
            _sync(recipients);
        }
    }
}
