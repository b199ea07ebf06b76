using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

/// <summary>
/// The screens' side of the quests: a UI event that a quest may count (a dialog shown, a guild
/// joined, the battle results closed) is sent to the town's quest manager as a command; and
/// "show me": taking the player to where a quest is done.
/// </summary>
public class QuestManagerUX
{
    private static QuestManagerUX sInstance;

    public static QuestManagerUX Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new QuestManagerUX();
            }
            return sInstance;
        }
    }

    /// <summary>
    /// Sends the event to the town, where the quests count it.
    /// </summary>
    public void FireEvent(EventDescription eventDescription)
    {
        if (EVVONEX.Anvil.Anvil.UxManager != null)
        {
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(new UxTrackClickCommand(eventDescription));
        }
    }

    /// <summary>
    /// Takes the player to where the quest is done: opens the screen its show-me names (things
    /// done in the town itself need no screen) and points the show-me arrow at the spot.
    /// </summary>
    public void ShowMe(ProtoQuest quest)
    {
        QuestShowMeDefinition showMe = quest != null ? quest.QuestShowMe : null;
        if (showMe == null)
        {
            return;
        }

        OpenShowMeScreen(showMe);
        if (showMe.ShowMeArrow != null)
        {
            PointShowMeArrow(quest, showMe.ShowMeArrow);
        }
    }

    /// <summary>
    /// The quest list's Show Me button: the quest list closes, then ShowMe.
    /// </summary>
    public void ShowMeButton(ProtoQuest quest)
    {
        if (UIManager.Instance != null)
        {
            UIManager.Instance.PopDialog<QuestsDialog>();
        }
        ShowMe(quest);
    }

    private static void OpenShowMeScreen(QuestShowMeDefinition showMe)
    {
        UIManager ui = UIManager.Instance;
        if (ui == null)
        {
            return;
        }

        switch (showMe.Show)
        {
            case QuestShowMeDefinition.ShowType.Build:
                BuilderOverlay overlay = ui.GetTopDialog<BuilderOverlay>();
                if (overlay != null)
                {
                    overlay.OnBuildClick();
                }
                break;
            case QuestShowMeDefinition.ShowType.Battle:
                if (string.IsNullOrEmpty(showMe.CampaignName))
                {
                    ui.PushDialog<CampaignMenu>();
                }
                else
                {
                    ui.PushDialog(typeof(WorldMapDialog), null, showMe.CampaignName);
                }
                break;
            case QuestShowMeDefinition.ShowType.Shop:
                ui.GoToShop(RTSData.LoadedData.GetProtoObject<ProtoShopCategory>(showMe.ShopCategory, false));
                break;
            case QuestShowMeDefinition.ShowType.Pandora:
                ui.PushDialog<ShopDialog>();
                break;
            case QuestShowMeDefinition.ShowType.CardCollection:
            case QuestShowMeDefinition.ShowType.CardUpgrade:
                ui.PushDialog<CardCollectionDialog>();
                break;
            case QuestShowMeDefinition.ShowType.SocialHub:
                ui.PushDialog<SocialDialog>();
                break;
            case QuestShowMeDefinition.ShowType.Guild:
                ui.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Guild });
                break;
            case QuestShowMeDefinition.ShowType.Friends:
                ui.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Friends });
                break;
            case QuestShowMeDefinition.ShowType.Profile:
                ui.PushDialog<SocialDialog>(new SocialDialog.SetupState { Tab = SocialDialog.Tab.Profile });
                break;
            case QuestShowMeDefinition.ShowType.Temple:
                ui.PushDialog(typeof(ChangeGodDialog), showMe.TempleDestination, null);
                break;
        }
    }

    /// <summary>
    /// Puts the arrow on the named object once it exists (a dialog may still be animating in),
    /// unless the quest has been completed meanwhile.
    /// </summary>
    private static void PointShowMeArrow(ProtoQuest quest, ShowArrowDefinition arrow)
    {
        Action place = null;
        place = () =>
        {
            RTSBuilderSim town = Anvil.BuilderSim;
            if (town == null || town.QuestManager.IsQuestCompleted(quest.Id))
            {
                return;
            }

            GameObject target = FindArrowTarget(arrow);
            if (target == null)
            {
                LeanTween.delayedCall(0.05f, place);
                return;
            }

            ArrowIndicator.AddArrowIndicator(target, arrow.ArrowDirectionInDegrees, Vector3.zero, arrow.WaitForDialog, arrow.SelectedObject, false, arrow.ResetQuestOnOther ? quest : null, arrow.Asset);
        };
        LeanTween.delayedCall(arrow.Delay, place);
    }

    private static GameObject FindArrowTarget(ShowArrowDefinition arrow)
    {
        if (!string.IsNullOrEmpty(arrow.WaitForDialog))
        {
            GameObject dialog = GameObject.Find(arrow.WaitForDialog);
            return dialog != null ? dialog.transform.Find(arrow.TargetName, true) : null;
        }

        return GameObject.Find(arrow.TargetName);
    }
}
