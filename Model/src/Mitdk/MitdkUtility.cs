using Dk.Digst.Digital.Post.Memolib.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Mitdk
{
	/// <summary>
	/// Class defining mitdk message header info
	/// </summary>
	public class MitdkMessageHeaderInfo
	{
		/// <summary>
		/// The message header
		/// </summary>
		public MessageHeader MessageHeader { get; set; }

		/// <summary>
		/// Converted recipients acceptable to MITDK (needs a GUID as messages uuid for upload)
		/// </summary>
		public List<MitdkRecipient> Recipients { get; set; }

		/// <summary>
		/// Base64 encoded sign follow document
		/// </summary>
		public string MainDocumentFile { get; set; }

		/// <summary>
		/// The signinfo object
		/// </summary>
		public MitdkSignatureInfo SignatureInfo { get; set; }
	}

	/// <summary>
	/// Class defining mitdk recipient
	/// </summary>
	public class MitdkRecipient
	{
		/// <summary>
		/// Host part appended after the sender id, so every generated address ends in this domain.
		/// </summary>
		public const string MitdkDigitalPostDkDomain = "Mitdk.Digital-Post.dk";

		/// <summary>
		/// Generated Guid (mandatory for MITDK)
		/// </summary>
		public string MessageUuid { get; set; }

		/// <summary>
		/// Existing recipient object
		/// </summary>
		public Recipient Recipient { get; set; }

		/// <summary>
		/// IXNEBEX Notification content
		/// </summary>
		public string Notification { get; set; }

		public string CreateMailAddress(Sender sender)
		{
			// A 10 character id keeps only its first 6 characters plus "xxxx", so "0101901234"
			// becomes "010190xxxx" and the contact point is not added.
			var recipientId =
				Recipient.recipientID.Length == 10
					? Recipient.recipientID.Substring(0, 6) + "xxxx" // Private journal needs to not be shared with the public as it is a mailbox.
					: string.IsNullOrWhiteSpace(Recipient?.ContactPoint?.contactPointID)
						? Recipient.recipientID
						: Recipient.recipientID + "." + Recipient.ContactPoint.contactPointID;

			// The sender's contact point id, when present, is appended to the sender id, as for the
			// recipient.
			var senderId = string.IsNullOrWhiteSpace(sender?.ContactPoint?.contactPointID)
				? sender.senderID
				: sender.senderID + "." + sender.ContactPoint.contactPointID;

			return recipientId + "@" + senderId + "." + MitdkDigitalPostDkDomain;
		}
	}

	/// <summary>
	/// Class defining signature info for mitdk
	/// </summary>
	public class MitdkSignatureInfo
	{
		/// <summary>
		/// The time where signing must be completed
		/// </summary>
		public DateTime? DueDateTime { get; set; }

		/// <summary>
		/// Due to the slowness of the IDP we are given a unique string per recipient that we can link together.
		/// </summary>
		public string GroupSigningId { get; set; }

		/// <summary>
		/// The memos uuid
		/// </summary>
		public string MessageUuid { get; set; }
		
		/// <summary>
		/// The base64 sign follow document
		/// </summary>
		public string SignaturFollowDocumentFile { get; set; }

		/// <summary>
		/// True to require the sign following order specified.
		/// </summary>
		public bool RequireSignOrder { get; set; }
	}

	/// <summary>
	/// Builds outbound headers with sender and recipient swapped; both entry points accept only
	/// messages whose recipient is a CVR.
	/// </summary>
	public class MitdkUtility
	{
		/// <summary>
		/// Placeholder written into messageUUID fields, to be replaced by the real message uuid
		/// later.
		/// </summary>
		public const string MessageUuidTag = "#MESSAGEUUID#";
		public const string MessageReplyLinkIdTag = "DPGLINKID";

		/// <summary>
		/// Creates a new Osl compatible reply message header info
		/// Will throw if message not supported (must be a cvr message)
		/// (Fetches the original message that should be resent, and recreate it with flipped sender / recipient)
		/// </summary>
		/// <param name="originalHeader"></param>
		/// <returns></returns>
		public static MitdkMessageHeaderInfo ConvertToReply(MessageHeader originalHeader)
		{
			// Throws NullReferenceException rather than this exception when Recipient is null.
			if (originalHeader.Recipient.idType != "CVR")
			{
				throw new Exception("Invalid Recipient type " + originalHeader.Recipient.idType);
			}

			// Clone original
			var header = JsonConvert.DeserializeObject<MessageHeader>(JsonConvert.SerializeObject(originalHeader));

			// Find the sender reply data on the current recipient of the message
			var senderReplyData = header.ReplyData?.FirstOrDefault(r => r.messageUUID == header.messageUUID);

			// If no reply data exists for the sender of the message, then the current sender is the first sender
			if (senderReplyData == null)
			{
				// Create new message
				return CreateNewMessageHeader(header);
			}

			// The reply data for the message that the sender's own message answered, if any.
			var recipientReplyData =
				header.ReplyData?.FirstOrDefault(r => r.messageUUID == senderReplyData.replyUUID);

			//When we reply we clear attention data as it doesnt make sense to reply to it.
			header.Recipient = null;

			// Not null here: senderReplyData was found in ReplyData, so the array exists.
			var replyData = header.ReplyData.ToList();
			if (recipientReplyData != null)
			{
				//Add a new replydata to the end of a conversation containing the multi-recipient collection data.
				replyData.Add(new ReplyData
				{
					AdditionalReplyData = CopyAdditionalReplyData(recipientReplyData),
					caseID = recipientReplyData.caseID,
					contactPointID = recipientReplyData.contactPointID,
					generatingSystemID = recipientReplyData.generatingSystemID,
					messageID = recipientReplyData.messageID,
					messageUUID = MessageUuidTag, // Current Recipients messageUUID, the one we are upgrading to the sender reply data
					recipientID = recipientReplyData.recipientID,
					replyUUID = senderReplyData.messageUUID, // The message we are replying to, becomes the new replyUUID
					senderID = recipientReplyData.senderID
				});
			}
			else
			{
				// SI reply
				//Add a new replydata to the end of a conversation containing the current cvr collection data.
				replyData.Add(new ReplyData
				{
					contactPointID = originalHeader.Recipient.ContactPoint?.contactPointID,
					messageUUID = MessageUuidTag,
					recipientID = null,
					replyUUID = senderReplyData.messageUUID,
					senderID = originalHeader.Recipient.recipientID,
					caseID = null,
					comment = null,
					messageID = null
				});
			}

			//Create a new outbound message, so remove identifiers.
			header.ContentData = null; //In MVP we do NOT sent the attachement, it lives only in the senders postkasse!
			// Identifiers from the original conversation are dropped so the result goes out as a
			// new message.
			header.ForwardData = null;
			header.ReplyData = replyData.ToArray();

			//New message
			header.messageUUID = MessageUuidTag;

			//IXNEBEX handles this
			header.additionalNotification = null;

			//Not handled in mitdk MVP 1.0
			header.doNotDeliverUntilDateSpecified = false;
			// The Specified flags are cleared, so these values are not serialized.
			header.doNotDeliverUntilDate = DateTime.MinValue;
			header.legalNotification = false;
			header.replyByDateTimeSpecified = false;
			header.replyByDateTime = DateTime.MinValue;

			// Uses originalHeader, because header.Recipient was already cleared above.
			header.Sender = CreateSender(originalHeader, recipientReplyData);

			// The original sender becomes the only recipient.
			var recipient = CreateRecipientFromSender(originalHeader);

			header.reply = true;

			var converted = new MitdkMessageHeaderInfo
			{
				MessageHeader = header
			};

			converted.Recipients = new List<MitdkRecipient>
			{
				new MitdkRecipient
				{
					// Each recipient gets its own fresh uuid, separate from the header
					// placeholder.
					MessageUuid = Guid.NewGuid().ToString(),
					Recipient = recipient
				}
			};

			// The recipient travels in Recipients only, never inside the header.
			header.Recipient = null;

			return converted;
		}

		/// <summary>
		/// Starts a conversation fresh: the only reply data entry has no replyUUID and carries the
		/// case and message ids from the earlier recipient entry when one exists.
		/// </summary>
		public static MitdkMessageHeaderInfo CreateNewMessageHeader(MessageHeader originalHeader)
		{
			if (originalHeader.Recipient.idType != "CVR")
			{
				throw new Exception("Invalid Recipient type " + originalHeader.Recipient.idType);
			}

			// Find the sender reply data on the current recipient of the message
			var senderReplyData = originalHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == originalHeader.messageUUID);

			// Without sender reply data there is no chain to follow, so only the current recipient
			// supplies the values.
			var recipientReplyData = senderReplyData == null
				? null
				: originalHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == senderReplyData.replyUUID);

			//Create a new outbound message.
			var newHeader = new MessageHeader();
			newHeader.Sender = new Sender();
			newHeader.messageUUID = MessageUuidTag;
			var replyData = new List<ReplyData>();
			replyData.Add(new ReplyData
			{
				contactPointID = recipientReplyData?.contactPointID ?? originalHeader.Recipient.ContactPoint?.contactPointID,
				messageUUID = newHeader.messageUUID,
				recipientID = null,
				replyUUID = null,
				senderID = recipientReplyData?.senderID ?? originalHeader.Recipient.recipientID,

				caseID = recipientReplyData?.caseID,
				comment = recipientReplyData?.comment,
				messageID = recipientReplyData?.messageID
			});
			newHeader.messageID = recipientReplyData?.messageID;
			newHeader.ReplyData = replyData.ToArray();
			// Replaces the empty Sender set above.
			newHeader.Sender = CreateSender(originalHeader, recipientReplyData);
			var recipient = CreateRecipientFromSender(originalHeader);
			// Copies the original reply flag instead of forcing it to true as ConvertToReply does.
			newHeader.reply = originalHeader.reply;

			return new MitdkMessageHeaderInfo
			{
				MessageHeader = newHeader,
				Recipients = new List<MitdkRecipient>
				{
					new MitdkRecipient
					{
						MessageUuid = Guid.NewGuid().ToString(),
						Recipient = recipient
					}
				}
			};
		}

		/// <summary>
		/// Sender id falls back from the reply data to the original recipient; the label uses the
		/// reply data's senderID, not a label.
		/// </summary>
		private static Sender CreateSender(MessageHeader originalHeader, ReplyData recipientReplyData)
		{
			var sender = new Sender();
			sender.AttentionData = null;
			sender.ContactPoint = originalHeader.Recipient.ContactPoint;
			sender.senderID = recipientReplyData?.senderID ?? originalHeader.Recipient.recipientID;
			sender.idType = "CVR";
			sender.label = recipientReplyData?.senderID ?? originalHeader.Recipient.label;
			// A differing contact point in the reply data, compared case-insensitively, replaces
			// the recipient's own one.
			if (!string.IsNullOrWhiteSpace(recipientReplyData?.contactPointID))
			{
				//If the contact point is not the same as the current recipient, we must select that as the new sender.
				if (recipientReplyData.contactPointID.ToLower() != originalHeader.Recipient?.ContactPoint?.contactPointID?.ToLower())
				{
					sender.ContactPoint = new ContactPoint
					{
						contactPointID = recipientReplyData.contactPointID
					};
				}
			}
			return sender;
		}

		private static Recipient CreateRecipientFromSender(MessageHeader originalHeader)
		{
			return new Recipient
			{
				AttentionData = originalHeader.Sender.AttentionData,
				idType = originalHeader.Sender.idType,
				label = originalHeader.Sender.label,
				recipientID = originalHeader.Sender.senderID,
				ContactPoint = originalHeader.Sender.ContactPoint
			};
		}

		/// <summary>
		/// Returns null when the source has no additional reply data.
		/// </summary>
		private static AdditionalReplyData[] CopyAdditionalReplyData(ReplyData recipientReplyData)
		{
			return recipientReplyData.AdditionalReplyData?.Select(a => new AdditionalReplyData
			{
				label = a.label,
				value = a.value
			}).ToArray();
		}
	}
}
