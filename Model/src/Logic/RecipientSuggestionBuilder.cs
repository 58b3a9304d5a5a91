using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Logic
{
    /// <summary>
    /// Builds recipient typeahead suggestions from known recipients.
    /// </summary>
    public static class RecipientSuggestionBuilder
    {
        /// <summary>
        /// A query is asked only when it holds at least minLength characters, blanks at both ends
        /// not counted.
        /// </summary>
        public static bool ShouldQuery(string query, int minLength)
        {
            return query != null && query.Trim().Length >= minLength;
        }

        /// <summary>
        /// Candidates whose address or name contains the query, ignoring case, in the given order,
        /// each address once, at most maxResults. A query that ShouldQuery rejects gives none.
        /// </summary>
        public static List<AddressSuggestion> BuildFiltered(IEnumerable<MailRecipient> candidates, string query, int maxResults, int minLength)
        {
            if (candidates == null || !ShouldQuery(query, minLength))
            {
                return new List<AddressSuggestion>();
            }

            var text = query.Trim();
            return candidates
                .Where(c => c != null && !string.IsNullOrWhiteSpace(c.MailAddress)
                            && (c.MailAddress.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                                || (c.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .GroupBy(c => c.MailAddress.Trim(), StringComparer.OrdinalIgnoreCase)
                .Take(Math.Max(0, maxResults))
                .Select(g => new AddressSuggestion { MailAddress = g.Key, Name = g.First().Name })
                .ToList();
        }
    }
}
