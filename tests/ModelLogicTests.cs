/*
 * Tests three pieces of model logic through public static calls: choosing a sender for the mail
 * window, checking addresses and extra headers with domain routing, and building recipient
 * suggestions. Inputs are built fresh in each test or read from a list no test changes, so no test
 * depends on another.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using Model.Logic;
using Xunit;

namespace Tests
{
    public class MinimalGuiSenderSelectorTests
    {
        /// <summary>
        /// The entries are out of name order, with the own mailbox in the middle, so choosing by
        /// name, by list position or by the own flag gives a different answer each time.
        /// </summary>
        private static List<SecureMailBox> Senders() => new List<SecureMailBox>
        {
            new SecureMailBox { MailAddress = "zeta@firm.dk", Name = "Zeta" },
            new SecureMailBox { MailAddress = "own@firm.dk", Name = "Own", OwnMailBox = true },
            new SecureMailBox { MailAddress = "alpha@firm.dk", Name = "Alpha" }
        };

        /// <summary>
        /// The second row shows that encryption beats a From match. The last row shows that the
        /// fallback sorts by name, giving Alpha even though Zeta is first in the list.
        /// </summary>
        [Theory]
        [InlineData(false, "Zeta@Firm.dk", null, "zeta@firm.dk")]   // the sender that matches From, ignoring case
        [InlineData(true, "zeta@firm.dk", null, "own@firm.dk")]     // encryption: the own mailbox first
        [InlineData(false, "own@firm.dk", "alpha@firm.dk", "alpha@firm.dk")] // From is the own configured mailbox: the default
        [InlineData(false, "other@firm.dk", null, "alpha@firm.dk")] // no match: first by name
        public void Picks_the_sender_by_the_first_rule_that_matches(bool rms, string from, string defaultMailbox, string expected)
        {
            var result = MinimalGuiSenderSelector.SelectSender(Senders(), false, false, false, rms, from, "own@firm.dk", defaultMailbox);

            Assert.Null(result.DisplayError);
            Assert.Equal(expected, result.SelectedSender.MailAddress);
        }

        [Fact]
        public void An_existing_digital_post_header_needs_exactly_one_sender()
        {
            var narrowed = MinimalGuiSenderSelector.SelectSender(Senders(), true, false, true, false, "ZETA@firm.dk", "own@firm.dk", null);
            // With the first and third flags set, the candidates narrow to the one From match,
            // which is found despite the upper-case From.
            Assert.Equal("zeta@firm.dk", Assert.Single(narrowed.SelectedSenders).MailAddress);

            // Setting the second flag instead of the first, with the third still set, leaves no
            // single sender, so the call reports the error constant and selects nothing.
            var ambiguous = MinimalGuiSenderSelector.SelectSender(Senders(), false, true, true, false, "zeta@firm.dk", "own@firm.dk", null);
            Assert.Equal(MinimalGuiSenderSelector.ErrorDigitalPostRequiresSpecificMailbox, ambiguous.DisplayError);
            Assert.Null(ambiguous.SelectedSender);
        }

        [Fact]
        public void No_senders_gives_no_sender_and_no_error()
        {
            // An empty candidate list is not an error: the result carries neither a sender nor a
            // message.
            var result = MinimalGuiSenderSelector.SelectSender(new List<SecureMailBox>(), false, false, false, false, "a@firm.dk", "own@firm.dk", null);

            Assert.Null(result.DisplayError);
            Assert.Null(result.SelectedSender);
        }
    }

    public class AddressRuleTests
    {
        /// <summary>
        /// A dot may not begin, end or double in the local part, and the domain needs a dot with at
        /// least two letters after it. A quoted local part with a space, and non-ASCII letters,
        /// both pass.
        /// </summary>
        [Theory]
        [InlineData("anna.berg@firm.dk", true)]
        [InlineData("søren@firma.dk", true)]
        [InlineData("\"a b\"@firm.dk", true)]
        [InlineData(".anna@firm.dk", false)]
        [InlineData("anna.@firm.dk", false)]
        [InlineData("an..na@firm.dk", false)]
        [InlineData("anna@firm.d", false)]
        [InlineData("anna@firm", false)]
        [InlineData("@firm.dk", false)]
        [InlineData(null, false)]
        public void Checks_the_form_of_a_mail_address(string address, bool valid)
        {
            Assert.Equal(valid, EmailAddressValidator.IsValid(address));
        }

        /// <summary>
        /// "a||b" still splits into "a" and "b", but an empty value, a third piece or a blank line
        /// fails, and on failure both outputs are null.
        /// </summary>
        [Theory]
        [InlineData("X-Case|4711", true, "X-Case", "4711")]
        [InlineData("a||b", true, "a", "b")]
        [InlineData("a|", false, null, null)]
        [InlineData("a|b|c", false, null, null)]
        [InlineData("  ", false, null, null)]
        public void Parses_an_extra_header_as_name_and_value(string header, bool ok, string name, string value)
        {
            Assert.Equal(ok, ExtraHeaderParser.TryParse(header, out var parsedName, out var parsedValue));
            Assert.Equal(name, parsedName);
            Assert.Equal(value, parsedValue);
        }

        [Fact]
        public void Routes_by_the_end_of_the_address_ignoring_case_and_blanks()
        {
            // The address is trimmed and compared ignoring case before its end is checked, and a
            // null address gives false.
            Assert.True(DigitalPostRouting.IsAddressForDomain(" 12345678@Digital-Post.DK ", "digital-post.dk"));
            Assert.False(DigitalPostRouting.IsAddressForDomain(null, "digital-post.dk"));
            Assert.True(DigitalPostRouting.ContainsDeliveryForDomain(new[] { "a@firm.dk", "1@digital-post.dk" }, "digital-post.dk"));
            Assert.False(DigitalPostRouting.ContainsDeliveryForDomain(null, "digital-post.dk"));
        }
    }

    public class RecipientSuggestionBuilderTests
    {
        /// <summary>
        /// Each entry tests one rule: an upper-case repeat of an address, a blank address, a match
        /// in the domain only, a match in the name only, and no match at all.
        /// </summary>
        private static readonly List<MailRecipient> Known = new List<MailRecipient>
        {
            new MailRecipient { Name = "Anna", MailAddress = "anna@firm.dk" },
            new MailRecipient { Name = "Bo", MailAddress = "bo@annasen.dk" },
            new MailRecipient { Name = "Anna again", MailAddress = "ANNA@firm.dk" },
            new MailRecipient { Name = "No address", MailAddress = " " },
            new MailRecipient { Name = "Carl Annersen", MailAddress = "carl@other.dk" },
            new MailRecipient { Name = "Dorte", MailAddress = "dorte@other.dk" }
        };

        [Fact]
        public void Suggests_the_candidates_that_match_each_address_once()
        {
            var suggestions = RecipientSuggestionBuilder.BuildFiltered(Known, " ANN ", 8, 2);

            Assert.Equal(new[] { "anna@firm.dk", "bo@annasen.dk", "carl@other.dk" }, suggestions.Select(s => s.MailAddress));
            Assert.Equal("Carl Annersen", suggestions[2].Name);
        }

        [Fact]
        public void Gives_at_most_the_number_asked_for()
        {
            Assert.Single(RecipientSuggestionBuilder.BuildFiltered(Known, "ann", 1, 2));
        }

        /// <summary>
        /// The length is counted after trimming, so " a  " is one character, below the minimum of
        /// 2, just as null is.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("a")]
        [InlineData(" a  ")]
        public void A_query_shorter_than_the_minimum_asks_nothing(string query)
        {
            Assert.False(RecipientSuggestionBuilder.ShouldQuery(query, 2));
            Assert.Empty(RecipientSuggestionBuilder.BuildFiltered(Known, query, 8, 2));
        }

        [Fact]
        public void No_candidates_give_no_suggestions()
        {
            Assert.Empty(RecipientSuggestionBuilder.BuildFiltered(null, "anna", 8, 2));
        }
    }
}
