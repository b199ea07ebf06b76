/*
 * Shows a temple card's details next to the current god's power card and abilities. Setup stores
 * the card instance, and SetupStats builds everything from it. It covers the card view in
 * battle-reward mode, the name, description and temple stats. The god power comes from the first
 * battle deck entry, followed by the god's visible abilities. Closing reactivates the overlay
 * dialog, and the temple button opens ChangeGodDialog only when god switching is enabled.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using System.Linq;
using UnityEngine;
using TMPro;

public class InspectTempleDialog : DialogBase
{
    public class SetupState
    {
        public RTSCardInstanceData CardInstance;
    }

    [Header("CardInfo")]
    public PlayableCard SelectedCard;
    public TextMeshProUGUI CardDescription;
    public TextMeshProUGUI Name;
    public Transform StatsContainer;
    public GameObject StatsObject;
    public GodPowerCard GodPower;
    public TextMeshProUGUI GodPowerLabel;
    public Transform GodPowerStatsContainer;
    public GameObject GodPowerStatsObject;

    public GameObject SkillsPanel;
    public GameObject SkillSlider;

    public GameObject RemoveFromTownButton;

    private SetupState _setupState;

    #region Public

    public override void Setup(System.Object state, System.Action callback)
    {
        _setupState = state as SetupState;

        SetupStats();

        base.Setup(state, callback);
    }

    #endregion

    void SetupStats()
    {
        var setupState = new PlayableCard.SetupState
        {
            CardInstanceData = _setupState.CardInstance,
            Mode = PlayableCard.Mode.BattleReward
        };

        SelectedCard.Setup(setupState);

        ProtoCard card = _setupState.CardInstance.Proto;
        ProtoCardUX cardUX = (ProtoCardUX)card.UxId.Proto;
        Name.SetText(cardUX?.FriendlyName);
        CardDescription.SetText(cardUX.FriendlyDesc);

        // The temple stats are built from the instance's card reference, and each stat entry gets
        // its own copy of the StatsObject template in StatsContainer.
        UIHelpers.SetupContainer<UnitInfoStatObject, UIHelpers.StatData>(StatsObject, StatsContainer.gameObject, UIHelpers.GetTempleStats(_setupState.CardInstance.CardReference, RuntimeCardReference.Null, false, false),
            (statObject, statData) =>
            {
                UIHelpers.OnShowUnitInfoStatObject(statObject, statData);
            });

        // Setup God power
        var godProto = EVVONEX.Anvil.Anvil.BuilderSim.GetCurrentGod();

        // The god power card is read from index 0 of the army's battle deck, so that deck must
        // have at least one entry.
        RTSCardInstanceData godPowerCardData = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(EVVONEX.Anvil.Anvil.BuilderSim.Army.BattleDeck[0]);
        GodPower.Setup(godPowerCardData);

        GodPowerLabel.SetText(godPowerCardData.ProtoUX.FriendlyName);

        // The god power stats reuse the StatsObject template, placed in GodPowerStatsContainer.
        UIHelpers.SetupStatsForSpellCardUpgrade(godPowerCardData.CardReference, GodPowerStatsContainer, StatsObject, RuntimeCardReference.Null);

        // Setup abilities
        var allAbilities = godProto.OffenseAbilities.Concat(godProto.DefenseAbilities)
            .Where(a => !((ProtoAbilityUx)((ProtoAbility)a.Proto).UxId.Proto).Hidden)
            .OrderBy(a => ((ProtoAbility)a.Proto).RequiredTempleLevel)
            .ToList();

        // Populate available abilities
        UIHelpers.SetupContainer<SkillXPSlider, ProtoId>
            (SkillSlider, SkillsPanel, allAbilities,
            (skillSlider, protoId) =>
            {
                // allAbilities lists offense abilities, then defense abilities, without those
                // whose UX is hidden, sorted by required temple level. Because OrderBy is stable,
                // abilities with equal levels keep offense before defense.
                ProtoAbility ability = (ProtoAbility)protoId.Proto;

                skillSlider.Setup(ability, godProto);
                // Each slider's level display is hidden.
                skillSlider.Level.SetGameObjectActive(false);

                ProtoAbilityUx abilityUx = ability.UxId.Proto as ProtoAbilityUx;
                skillSlider.AddTooltip(abilityUx.FriendlyName, abilityUx.FriendlyDescription);
            });
    }

    #region ButtonHandlers

    public override void OnExitButtonClicked()
    {
        base.OnExitButtonClicked();

        // Closing turns the active UX's overlay dialog back on.
        EVVONEX.Anvil.Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(true);
    }

    public void OnClickGoToTemple()
    {
        if (RTSData.ProtoGlobals.GodSwitchingEnabled)
        {
            UIManager.Instance.PushDialog<ChangeGodDialog>();
        }
    }

    #endregion
}
