/*
 * Handles one dialog for two uses: creating a guild or renaming one. A non-null state selects
 * rename mode and fills the name field from it, while null shows the creation cost on the create
 * button.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using EVVONEX.Anvil;
using TMPro;
using UnityEngine;

public class NewGuildDialog : DialogBase
{
	public TextMeshProUGUI TitleLabel;
	public TextMeshProUGUI DescriptionLabel;
	public TMP_InputField NameInput;
    
	public BFResourceButton CreateGuildButton;
	public GameObject ChangeNameButton;

	public override void Setup(object state, Action callback)
	{
		// Any non-null state selects rename mode. The state is cast with as, so it must be a Guild
		// for the name to be read.
		bool cn = state != null;
		if (cn)
		{
			var guild = state as Guild;
			NameInput.text = guild.Name;
		}
		else
		{
			var cmd = new CreateGuildCommand();
			// The button displays the creation costs as the sim computes them from a new
			// CreateGuildCommand.
			var allCosts = cmd.GetCosts(Anvil.BuilderSim);
			CreateGuildButton.Setup("Create_Guild", allCosts);
		}
		
		TitleLabel.SetText(cn ? RTSData.LocString("Change Name") : RTSData.LocString("Create_Guild"));
		string description = string.Empty;
		if (!cn)
		{
			description = RTSData.LocString("Starting a Guild?").ToString();
		}
		// The name hint is always appended, so in rename mode the description starts with a space.
		description = description + " " + RTSData.LocString("Better choose an awesome name!").ToString();
		         
		this.DescriptionLabel.SetText(description);
		ChangeNameButton.SetActive(cn);
		CreateGuildButton.gameObject.SetActive(!cn);
		base.Setup(state, callback);
	}
	 

	public void OnClickUpdateName()
	{
		// Only the name is passed, with every other option as an empty string, and the dialog
		// closes without waiting for a result.
		GuildManagerUX.Instance.SetGuildOptions(NameInput.text , string.Empty, string.Empty, String.Empty, String.Empty);
		OnExitButtonClicked();
	}
	
	public void OnClickCreateGuild()
	{
		// The dialog is closed through the callback that CreateGuild receives.
		GuildManagerUX.Instance.CreateGuild(NameInput.text, OnExitButtonClicked);
	}
}
