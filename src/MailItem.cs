/*
 * Draws one mail row in the social dialog. It fills in the sender, text and date, rewrites the
 * text for guild invites and shared-card mails, and sets the read icon, selection colour and
 * attachment marker. The sender name is resolved asynchronously. ClickOpen tells the dialog which
 * mail was opened and marks it read.
 */
using System;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.PELMEVEL.RTS;

public class MailItem : MonoBehaviour
{

	public TextMeshProUGUI Name;
	public TextMeshProUGUI Message;
	public TextMeshProUGUI Date;
	public MailMessage MyMailMessage;
	public SocialDialog SocialDialog;
	public Image OpenMailImage;
	public Image AttachmentImage;

	public Sprite ReadMail;
	public Sprite UnreadMail;

	public Image BGImage;
	public Color NormalColor;

	public Color SelectedColor;

	public Color ReadColor;
	
	public void Setup(SocialDialog dialog,MailMessage mailMessage)
	{
		Name.SetText(mailMessage.UserName);
		// The subject is shown when present, and the body is used otherwise.
		Message.SetText(string.IsNullOrEmpty(mailMessage.Subject) ? mailMessage.Message : mailMessage.Subject);

		if (mailMessage.Type.Equals("guild_invite"))
		{
			// An invite that carries guild details also shows the leader and the member count;
			// otherwise only the guild name is shown.
			if (mailMessage.inviteGuild != null)
			{
				var guildInvite = RTSData.LocStringFormat("guild_invite_with_leader", mailMessage.inviteGuild.Name,
					mailMessage.inviteGuild.GetLeader().Name, mailMessage.inviteGuild.TotalMembers, mailMessage.Message);
				Message.SetText(guildInvite);
			}
			else
			{
				var guildInvite = RTSData.LocStringFormat("guild_invite", mailMessage.GuildName);
				Message.SetText(guildInvite);
			}
		}
		
		if (mailMessage.Type.Equals("shared_usage"))
		{
			if (mailMessage.GiftPayload.ContainsKey("thank"))
			{
				Message.text = RTSData.LocStringFormat("thank_mail_text", mailMessage.UserName);
			}
			else
			{
				Message.text = RTSData.LocStringFormat("no_thank_mail_text", mailMessage.UserName);
			}
			
			// The localized text is written back into the message object, so code that reads this
			// message later sees the rewritten text and subject.
			mailMessage.Message = Message.text;
			mailMessage.Subject = RTSData.LocString("Shared Card Rewards");
		}

		// Timestamp counts milliseconds since the Unix epoch in UTC.
		DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(mailMessage.Timestamp);
		// A negative timestamp means no date. Mail a day or more old shows the date and newer mail
		// shows the time, so a mail from 30 hours ago has Days of 1 and shows a date.
		if (mailMessage.Timestamp > -1)
		{
			Date.SetText(UIHelpers.ToDateString(mailMessage.Timestamp, DateTime.UtcNow.Subtract(time).Days >= 1 ? "M/dd/yyyy" : "h:mm tt"));
		}
		else
		{
			Date.SetText(string.Empty);
		}
		
		MyMailMessage = mailMessage;
		OpenMailImage.sprite = mailMessage.Read ? ReadMail : UnreadMail;
		SetupPatron ();
		SocialDialog = dialog;
		// The row is selected when it holds the same message as the dialog's current one.
		SetSelected (MyMailMessage == dialog.CurrentMailMessage);
		// && binds tighter than ||. A claim_leaderboard mail always shows the marker; otherwise
		// the marker needs a non-null GiftPayload plus either a "payload" key or the shared_usage
		// type.
		AttachmentImage.SetGameObjectActive(mailMessage.Type == "claim_leaderboard" || mailMessage.GiftPayload != null && (mailMessage.GiftPayload.ContainsKey("payload") || mailMessage.Type.Equals("shared_usage")));

		// A cached name is used at once; otherwise a callback fills it in later. The Name check
		// skips the update once the row is destroyed.
		var user = PlayerInfoManagerUX.Instance.GetInfo((MyMailMessage.BFID));
        if (user != null) {
			Name.text = user.Name;
		} else {
			PlayerInfoManagerUX.Instance.RequestNotification(MyMailMessage.BFID, delegate (UserInfo info) {
				if (this.Name == null)
                    return;
				this.Name.text = info.Name;
				this.MyMailMessage.UserName = info.Name;
			});
		}
	}

	public void SetSelected(bool selected)
	{
		// The selected colour wins over the read and unread colours.
		BGImage.color = selected ? SelectedColor : (MyMailMessage.Read ? ReadColor : NormalColor);
		// Sets the icon from the message's read state.
		this.OpenMailImage.sprite = MyMailMessage.Read ? ReadMail : UnreadMail;
	}

	public void ClickOpen()
	{
		// The dialog is notified before the message is flagged read.
		SocialDialog.OnMailClickOpen (MyMailMessage);
		MyMailMessage.Read = true;
		OpenMailImage.sprite = ReadMail;
		SetSelected (true);
	}

	public void ClickDelete()
	{
	}

	void SetupPatron()
	{

		// A BFID of -1 skips the lookup. When the lookup returns, it overwrites both the label and
		// the stored UserName.
		if (MyMailMessage.BFID != -1)
		{
			GuildManagerUX.Instance.GetPlayerSummaryInfo(MyMailMessage.BFID, (obj) =>
			{
				Name.text = obj.Name;
				MyMailMessage.UserName = obj.Name;			
			},
			 false);
		}						
	}

}
