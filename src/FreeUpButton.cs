/*
 * Shows one busy builder object as a speed-up button. Setup binds the object and fills in the
 * icon, time and gem price. Update refreshes the time and price every frame. OnClickFinish sends
 * an accelerate command, or opens the need-gems dialog. Setup must run before the first Update,
 * because Update reads mObjectForThisButton without a null check. Once the price reaches zero,
 * Update destroys the button's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Anvil;
using EVVONEX.Core;

public class FreeUpButton : MonoBehaviour
{
    public Image ItemImage;
    public Text Name;
    public Text Time;
    public Text Citizens;
    public Text GemCost;
    /// <summary>
    /// The builder object this button speeds up. Only Setup assigns it; Update and OnClickFinish
    /// read it.
    /// </summary>
    public RTSBuilderObject mObjectForThisButton;

    public void Setup(RTSBuilderObject obj)
    {
        mObjectForThisButton = obj;

        // The building's UX proto is cast to ProtoBuildingUx to get its icon name. Any other proto
        // type makes the cast throw.
        ProtoBuildingUx buildingBuilderData = (ProtoBuildingUx)(mObjectForThisButton.ProtoBuilding.UxId.Proto);
        ItemImage.sprite = UIManager.GetUISpriteByName(buildingBuilderData.IconName);
        // The remaining task time becomes a fixed-point number of seconds and is converted to int
        // before it is formatted.
        Time.text = UIHelpers.SecondsToTimeString(EVVONEX.Core.Time.TimeUtils.ToFixedPointNumber(mObjectForThisButton.TaskTimeRemaining).ToInt());

        if (mObjectForThisButton.Task == RTSBuildingTask.UpgradingBuilding)
        {
            Citizens.text = string.Empty;
        }
        else if (mObjectForThisButton.IsBusy)
        {
            Citizens.text = string.Empty;
        }

        int gemCost = 0;

        // The price comes from the simulation's time-to-premium conversion at the Default rate.
        gemCost = Anvil.BuilderSim.GetPremiumCostForTime(EVVONEX.Core.Time.TimeUtils.ToFixedPointNumber(mObjectForThisButton.TaskTimeRemaining), RTSBuilderSim.CostForTime.Default).ToInt();

        GemCost.text = "x " + gemCost.ToString();
    }

    private void Update()
    {
        int gemCost = 0;

        // The time text here comes from RemainingTaskDuration, while the price below still uses
        // TaskTimeRemaining.
        Time.text = UIHelpers.SecondsToTimeString(mObjectForThisButton.RemainingTaskDuration.ToInt());

        // An object that is no longer busy keeps gemCost at 0, which leads to the destroy below.
        if (mObjectForThisButton.IsBusy)
        {
            gemCost = Anvil.BuilderSim.GetPremiumCostForTime(EVVONEX.Core.Time.TimeUtils.ToFixedPointNumber(mObjectForThisButton.TaskTimeRemaining), RTSBuilderSim.CostForTime.Default).ToInt();
        }

        GemCost.text = "x " + gemCost.ToString();

        // Zero covers both an idle object and a remaining time whose computed price converts to 0.
        if (gemCost == 0)
            Destroy(this.gameObject); // when we have no remaining time
    }

    public void OnClickFinish()
    {
        AccelerateBuildingCommand c = new AccelerateBuildingCommand();
        c.BuildingId = mObjectForThisButton.InstanceID;

        // Any CanExecute failure, not only a gem shortage, opens the NeedGems dialog.
        if (c.CanExecute(Anvil.BuilderSim))
            Anvil.UxManager.ProcessBuilderCommand(c);
        else
            UIManager.Instance.PushDialog<GemUseDialog>(new GemUseDialog.SetupData() { type = GemUseDialog.GemUseCases.NeedGems }, null);

    }
}
