/*
 * Holds one parsed mail item and converts gift mail into the gift data used by the builder sim.
 * Equality and hashing use only Id, which lets the mailboxes' list lookups treat a refetched copy
 * of a message as the same item.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class MailMessage : IEquatable<MailMessage>
{
	public long BFID;

	public long GID;

	public string UserName;

	public string Subject;

	public string Message;

	public string Id;

	public string Type;

	public bool Read;

	public long Timestamp = -1L;

	public string icon = string.Empty;

	public Guild inviteGuild;

	public bool IsSystem;

	/// <summary>
	/// The raw payload dictionary from the server; ToGiftData reads its giftcard and qty entries.
	/// </summary>
	public Dictionary<string, object> GiftPayload;

	public Dictionary<string, object> Data;

	public string GuildName = string.Empty;

	public long ExpireTimestamp = -1L;

	public MailMessage()
	{
	}

	public MailMessage(long bfid_, string userName_, long gid_, string id_, string icon_, long timestamp_, string type_, bool read_, string subject_ = null, string message_ = null, bool system = false, Dictionary<string, object> giftPayload_ = null, string guildName = "", long expireTimestamp = -1L)
	{
		BFID = bfid_;
		GID = gid_;
		UserName = userName_;
		Timestamp = timestamp_;
		Subject = subject_;
		Message = message_;
		icon = icon_;
		Type = type_;
		Id = id_;
		Timestamp = timestamp_;
		Read = read_;
		IsSystem = system;
		GiftPayload = giftPayload_;
		GuildName = guildName;
		ExpireTimestamp = expireTimestamp;
	}

	public RTSBuilderSim.GiftData ToGiftData()
	{
		ProtoId cardId = ProtoId.Null;
		int qty = 0;
		object value = null;
		// A missing giftcard entry leaves the null card id and a missing qty leaves 0. The qty
		// arrives as a long and is narrowed to int.
		if (GiftPayload.TryGetValue("giftcard", out value))
		{
			cardId = RTSData.LoadedData.GetProtoObject<ProtoCard>(value as string).Id;
		}
		if (GiftPayload.TryGetValue("qty", out value))
		{
			qty = (int)(long)value;
		}
		// ExpireTimestamp is converted as milliseconds since the Unix epoch, and new gift data
		// always starts unclaimed.
		return new RTSBuilderSim.GiftData
		{
			GiftId = cardId,
			Qty = qty,
			FromUsername = UserName,
			FromBFID = BFID,
			MailId = Id,
			ExpireTime = TimeUtils.FromMillisecondsSinceUnixEpoch(ExpireTimestamp),
			Claimed = false
		};
	}

	public override int GetHashCode()
	{
		// Hash and equality both depend only on Id, so two messages with the same Id count as
		// equal in lists and sets whatever their other fields hold.
		return (Id != null) ? ((object)Id).GetHashCode() : 0;
	}

	public override bool Equals(object obj)
	{
		MailMessage mailMessage = obj as MailMessage;
		return mailMessage != null && Equals(mailMessage);
	}

	public bool Equals(MailMessage other)
	{
		return Id.Equals(other.Id);
	}
}
