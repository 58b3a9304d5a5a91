/*
 * Pins the exact results of the model's contact-point grouping, display names and reply building
 * through fixed inputs and expected outputs. ContactGroupTests check that a contact point with
 * groups is split into one copy per group path named "Parent - Child", and how hidden groups
 * change those paths. ContactPointDisplayNameTests fix the display strings for sender and
 * recipient contact points. MitdkUtilityTests build one answered message header with Answer and
 * check how ConvertToReply swaps the parties and extends the reply chain. They also check the
 * refusal to answer a message sent to a CPR and the mail address built for a recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dk.Digst.Digital.Post.Memolib.Model;
using Model;
using Model.Mitdk;
using Model.Mitdk.Dto;
using Model.NgDP;
using Model.NgDP.Dto;
using Xunit;

namespace Tests
{
    public class ContactGroupTests
    {
        // Parent "Region" holds "Nord" and a hidden "Intern".
        private static (NgDpContactGroup, NgDpContactGroup) NgDpGroups()
        {
            var region = new NgDpContactGroup { Name = "Region" };
            return (new NgDpContactGroup { Name = "Nord", Parent = region }, new NgDpContactGroup { Name = "Intern", Visible = false, Parent = region });
        }

        [Fact]
        public void NgDp_contact_points_are_split_per_group_path()
        {
            var (nord, hidden) = NgDpGroups();
            var senderPoint = new NgDpContactPoint { ContactPointId = "cp1", Name = "Sag", SecureMailBoxMailAddress = "sag@firm.dk", ContactGroups = new List<NgDpContactGroup> { nord, hidden } };
            var lookupPoint = new OrganisationContactPoint { Id = Guid.NewGuid(), Name = "Sag", ContactGroups = new List<NgDpContactGroup> { nord, hidden } };

            // The visible "Nord" gives the path "Region - Nord". The hidden "Intern" drops out of
            // its own path, leaving only its parent, "Region".
            var copies = senderPoint.ExtractGroupRelatedContactPoints();
            Assert.Equal(new[] { "Region - Nord", "Region" }, copies.Select(c => c.GroupConcatName));
            // Each copy is expected to keep the original point's secure mailbox address.
            Assert.All(copies, c => Assert.Equal("sag@firm.dk", c.SecureMailBoxMailAddress));
            // Each group contributes its own name and then its parent's, except the hidden
            // "Intern", which contributes only "Region"; hence the duplicate "Region".
            Assert.Equal(new[] { "Nord", "Region", "Region" }, senderPoint.GetAllGroupNames());

            // The lookup type OrganisationContactPoint is expected to give the same paths and
            // names as NgDpContactPoint for the same groups.
            Assert.Equal(new[] { "Region - Nord", "Region" }, lookupPoint.ExtractGroupRelatedContactPoints().Select(c => c.GroupConcatName));
            Assert.Equal(new[] { "Nord", "Region", "Region" }, lookupPoint.VisibleGroups());
        }

        [Fact]
        public void A_contact_point_without_groups_stands_alone()
        {
            var point = new NgDpContactPoint { ContactPointId = "cp1" };
            var lookupPoint = new OrganisationContactPoint();

            // Assert.Same requires that a point without groups comes back as the very same
            // instance, not a copy.
            Assert.Same(point, Assert.Single(point.ExtractGroupRelatedContactPoints()));
            Assert.Empty(point.GetAllGroupNames());
            Assert.Same(lookupPoint, Assert.Single(lookupPoint.ExtractGroupRelatedContactPoints()));
            Assert.Empty(lookupPoint.VisibleGroups());
        }

        [Fact]
        public void Mitdk_contact_points_are_split_per_group_path()
        {
            var region = new MitdkContactGroup { Name = "Region" };
            var point = new MitdkContactPoint { ContactPointId = "cp1", ContactGroups = new List<MitdkContactGroup> { new MitdkContactGroup { Name = "Syd", Parent = region }, new MitdkContactGroup { Name = "Skjult", Visible = false } } };
            var lookupRegion = new MitdkLookupOrganisationContactGroup { Name = "Region", Visible = false };
            var lookupPoint = new MitdkLookupOrganisationContactPoint { ContactGroups = new List<MitdkLookupOrganisationContactGroup> { new MitdkLookupOrganisationContactGroup { Name = "Syd", Parent = lookupRegion } } };

            // Unlike the NgDp case, a hidden group without a parent still yields a copy, with a
            // null GroupConcatName.
            Assert.Equal(new[] { "Region - Syd", null }, point.ExtractGroupRelatedContactPoints().Select(c => c.GroupConcatName));
            // Here the parent "Region" is the hidden one, so the path shrinks to "Syd" alone and
            // only "Syd" counts as visible.
            Assert.Equal("Syd", Assert.Single(lookupPoint.ExtractGroupRelatedContactPoints()).GroupConcatName);
            Assert.Equal(new[] { "Syd" }, lookupPoint.VisibleGroups());
        }
    }

    public class ContactPointDisplayNameTests
    {
        [Fact]
        public void Sender_contact_points_show_the_main_mailbox_or_group_and_name()
        {
            // Arguments are organisation name, CVR and point. A ContactPointId equal to the CVR
            // marks the main mailbox, giving "Firma - Hovedpostkasse".
            Assert.Equal("Firma - Hovedpostkasse", new NgDpContactPointDto("Firma", "12345678", new NgDpContactPoint { ContactPointId = "12345678" }).DisplayName);
            // With no organisation name the CVR is used as the prefix, followed by the group path
            // and the point's name.
            Assert.Equal("12345678 - Region - Sag", new NgDpContactPointDto(null, "12345678", new NgDpContactPoint { ContactPointId = "cp", Name = "Sag", GroupConcatName = "Region" }).DisplayName);
            // Without a name or group, the ContactPointId "cp" is shown.
            Assert.Equal("Firma - cp", new NgDpContactPointDto("Firma", "12345678", new NgDpContactPoint { ContactPointId = "cp" }).DisplayName);

            // For Mitdk, the main mailbox is recognised by Name equal to the CVR rather than by
            // ContactPointId.
            Assert.Equal("Firma - Hovedpostkasse", new MitdkContactPointDto("Firma", "12345678", new MitdkContactPoint { Name = "12345678" }).DisplayName);
            Assert.Equal("Firma - Region - Sag", new MitdkContactPointDto("Firma", "12345678", new MitdkContactPoint { ContactPointId = "cp", Name = "Sag", GroupConcatName = "Region" }).DisplayName);
        }

        [Fact]
        public void Recipient_contact_points_show_id_organisation_group_and_label()
        {
            var point = new ContactPoint { contactPointID = "cp", label = "Sag" };

            Assert.Equal("12345678 - Firma - Region - Sag", new ContactPointWrapperDto(point, "Region", "12345678", "Firma").DisplayName);
            // With neither organisation name nor label, the display falls back to the CVR and the
            // contactPointID.
            Assert.Equal("12345678 - cp", new ContactPointWrapperDto(new ContactPoint { contactPointID = "cp" }, null, "12345678").DisplayName);
            // A null point with an organisation name gives "Ingen kontaktpunkt".
            Assert.Equal("12345678 - Firma - Ingen kontaktpunkt", new ContactPointWrapperDto(null, null, "12345678", "Firma").DisplayName);
            // A ten-digit id with nothing else is shown alone.
            Assert.Equal("0101901234", new ContactPointWrapperDto(null, null, "0101901234").DisplayName);
            // With the fifth argument true, the sixth value is shown in place of the id.
            Assert.Equal("0101901235", new ContactPointWrapperDto(null, null, "0101901234", null, true, "0101901235").DisplayName);

            Assert.Equal("12345678 - Firma - Region - Sag", new MitdkContactPointWrapperDto(point, "Region", "12345678", "Firma", false).DisplayName);
            // With the Mitdk wrapper, a null point and no organisation name give "Hovedpostkasse"
            // after the CVR.
            Assert.Equal("12345678 - Hovedpostkasse", new MitdkContactPointWrapperDto(null, null, "12345678", null, false).DisplayName);
        }
    }

    public class MitdkUtilityTests
    {
        // A person (CPR) answered organisation 12345678, whose first message came from contact point cp1.
        private static MessageHeader Answer(bool withChain = true) => new MessageHeader
        {
            messageUUID = "m2",
            reply = false,
            legalNotification = true,
            Sender = new Sender { senderID = "0101901234", idType = "CPR", label = "Person" },
            Recipient = new Recipient { recipientID = "12345678", idType = "CVR", label = "Firma", ContactPoint = new ContactPoint { contactPointID = "cp1" } },
            ContentData = new ContentData(),
            ReplyData = withChain
                ? new[]
                {
                    new ReplyData { messageUUID = "m1", senderID = "12345678", contactPointID = "cp2", caseID = "sag-1", AdditionalReplyData = new[] { new AdditionalReplyData { label = "ref", value = "7" } } },
                    new ReplyData { messageUUID = "m2", replyUUID = "m1", senderID = "0101901234" }
                }
                : null
        };

        [Fact]
        public void A_reply_swaps_sender_and_recipient_and_extends_the_chain()
        {
            var info = MitdkUtility.ConvertToReply(Answer());
            var header = info.MessageHeader;

            // The reply's messageUUID is expected to be set to MitdkUtility.MessageUuidTag, not to
            // a real UUID.
            Assert.Equal(MitdkUtility.MessageUuidTag, header.messageUUID);
            Assert.True(header.reply);
            Assert.False(header.legalNotification);
            // Recipient and ContentData are cleared, and the sender becomes organisation 12345678.
            Assert.Null(header.Recipient);
            Assert.Null(header.ContentData);
            Assert.Equal("12345678", header.Sender.senderID);
            // The sender's contact point is cp2, taken from the first chain entry rather than cp1
            // from the received Recipient.
            Assert.Equal("cp2", header.Sender.ContactPoint.contactPointID);

            var added = header.ReplyData.Last();
            // Two existing entries plus one appended give a length of 3. The new entry answers
            // "m2" and copies caseID and AdditionalReplyData from the first entry.
            Assert.Equal(3, header.ReplyData.Length);
            Assert.Equal(MitdkUtility.MessageUuidTag, added.messageUUID);
            Assert.Equal("m2", added.replyUUID);
            Assert.Equal("sag-1", added.caseID);
            Assert.Equal("7", Assert.Single(added.AdditionalReplyData).value);

            // The original sender becomes the single recipient, keeping idType "CPR".
            var recipient = Assert.Single(info.Recipients);
            Assert.Equal("0101901234", recipient.Recipient.recipientID);
            Assert.Equal("CPR", recipient.Recipient.idType);
            // Each recipient is expected to carry its own MessageUuid that parses as a GUID.
            Assert.True(Guid.TryParse(recipient.MessageUuid, out _));
        }

        [Fact]
        public void Without_the_senders_reply_data_a_new_conversation_starts()
        {
            var info = MitdkUtility.ConvertToReply(Answer(withChain: false));
            // With ReplyData null, exactly one entry is created. It has no replyUUID, and its
            // senderID and contactPointID (cp1) come from the received Recipient.
            var replyData = Assert.Single(info.MessageHeader.ReplyData);

            Assert.Null(replyData.replyUUID);
            Assert.Equal("12345678", replyData.senderID);
            Assert.Equal("cp1", replyData.contactPointID);
            Assert.Equal("cp1", info.MessageHeader.Sender.ContactPoint.contactPointID);
            Assert.Equal("Firma", info.MessageHeader.Sender.label);
            // With a fresh chain the header is not marked as a reply, unlike the case with a
            // chain.
            Assert.False(info.MessageHeader.reply);
            Assert.Equal("0101901234", Assert.Single(info.Recipients).Recipient.recipientID);
        }

        [Fact]
        public void Only_messages_to_a_cvr_can_be_answered()
        {
            var header = Answer();
            header.Recipient.idType = "CPR";

            // Assert.Throws matches the exact type, so both methods must throw System.Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => MitdkUtility.ConvertToReply(header));
            Assert.Throws<Exception>(() => MitdkUtility.CreateNewMessageHeader(header));
        }

        [Fact]
        public void A_recipients_address_hides_a_cpr_and_names_the_sender()
        {
            var sender = new Sender { senderID = "12345678" };
            var withContactPoint = new Sender { senderID = "12345678", ContactPoint = new ContactPoint { contactPointID = "cp9" } };

            // A ten-digit recipient id is masked as "010190xxxx", and its contact point is left
            // out. The sender's CVR and "Mitdk.Digital-Post.dk" follow the "@".
            Assert.Equal("010190xxxx@12345678.Mitdk.Digital-Post.dk", new MitdkRecipient { Recipient = new Recipient { recipientID = "0101901234", ContactPoint = new ContactPoint { contactPointID = "x" } } }.CreateMailAddress(sender));
            // For a CVR recipient, its contact point follows the id after a dot ("87654321.cp1").
            // The sender's contact point cp9 follows the sender id in the same way.
            Assert.Equal("87654321.cp1@12345678.cp9.Mitdk.Digital-Post.dk", new MitdkRecipient { Recipient = new Recipient { recipientID = "87654321", ContactPoint = new ContactPoint { contactPointID = "cp1" } } }.CreateMailAddress(withContactPoint));
            // Without contact points, only the two ids remain.
            Assert.Equal("87654321@12345678.Mitdk.Digital-Post.dk", new MitdkRecipient { Recipient = new Recipient { recipientID = "87654321" } }.CreateMailAddress(sender));
        }
    }
}
