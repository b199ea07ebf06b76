using System;
using Billing;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using EVVONEX.UX;
using EVVONEX.UX.RTS;
using UnityEngine;

namespace EVVONEX.Anvil
{
    /// <summary>
    /// What the screens ask the facade beyond the town and battle: the mode the client is in,
    /// replay playback, pauses and sound of the world, real-money purchases, the account login
    /// and a restart when the session can't go on.
    /// </summary>
    public static partial class Anvil
    {
        private static RTSBattleSim sReplayingBattle;
        private static bool sRestartAsked;

        /// <summary>
        /// True while the town's build mode is the active view.
        /// </summary>
        public static bool BuilderMode
        {
            get { return ActiveUX is RTSBuildModeUX; }
        }

        /// <summary>
        /// Keeps the battle's world (its animations' sounds) quiet, as while the versus screen shows.
        /// </summary>
        public static bool DisableWorldSound { get; set; }

        /// <summary>
        /// Set by a quest that pauses the battle on activation, cleared by one that unpauses it.
        /// </summary>
        public static bool PausedByQuest { get; set; }

        /// <summary>
        /// The replay's play/pause button: true while the playing replay is held.
        /// </summary>
        public static bool ReplayIsPaused { get; set; }

        /// <summary>
        /// Finds the UX component of a visual by key (animation state effects ask it).
        /// </summary>
        public static IVisualUxComponentResolver VisualUxComponentResolver { get; set; } = new DefaultVisualUxComponentResolver();

        /// <summary>
        /// The local notification the game was opened through, as the platform reports it at
        /// launch; null when it was opened otherwise.
        /// </summary>
        public static string LaunchLocalNotification { get; set; }

        /// <summary>
        /// The replay being watched, kept when it starts so that it can be watched again.
        /// </summary>
        public static BattleSimReplay BattleReplay { get; set; }

        /// <summary>
        /// True while the battle being shown is a replay that has been started.
        /// </summary>
        public static bool IsReplaying
        {
            get { return sReplayingBattle != null && sReplayingBattle == BattleSim && BattleSim.IsReplay; }
        }

        /// <summary>
        /// Starts playing the battle shown when it is a replay (unpaused); nothing otherwise.
        /// </summary>
        public static void TryToStartReplay()
        {
            RTSBattleSim battle = BattleSim;
            if (battle == null || !battle.IsReplay)
            {
                return;
            }

            sReplayingBattle = battle;
            ReplayIsPaused = false;
        }

        /// <summary>
        /// Logs, once, that the player came in through a local notification.
        /// </summary>
        public static void TryLogLocalNotificationClicked()
        {
            string notification = LaunchLocalNotification;
            if (string.IsNullOrEmpty(notification))
            {
                return;
            }

            LaunchLocalNotification = null;
            Debug.Log("Opened through the local notification " + notification);
        }

        /// <summary>
        /// Opens the account login service. It can't be reached here, so the player is told so.
        /// </summary>
        public static void ShowRave()
        {
            UIManager ui = UIManager.Instance;
            if (ui == null)
            {
                Debug.LogWarning(BuiltInStrings.Instance.RAVE_INIT_ERROR.ToString());
                return;
            }

            ui.ShowMessageBox(MessageBox.ButtonState.CheckOnly, BuiltInStrings.Instance.ERROR, BuiltInStrings.Instance.RAVE_INIT_ERROR);
        }

        /// <summary>
        /// The session can't go on: tells the player why and restarts the game when they
        /// acknowledge it (at once without a UI). Asked again while the box shows, it does nothing.
        /// </summary>
        public static void HandleSessionRequiresRestart(SessionRequiresRestartReason reason)
        {
            if (sRestartAsked)
            {
                return;
            }

            LocalizedString title = BuiltInStrings.Instance.ERROR;
            LocalizedString message = RestartMessage(reason);
            UIManager ui = UIManager.Instance;
            if (ui == null)
            {
                Reset(title, message);
                return;
            }

            sRestartAsked = true;
            ui.HideConnectingPopup();
            ui.ShowMessageBox(MessageBox.ButtonState.CheckOnly, title, message, () =>
            {
                sRestartAsked = false;
                Reset(title, message);
            }, null);
        }

        private static LocalizedString RestartMessage(SessionRequiresRestartReason reason)
        {
            switch (reason)
            {
                case SessionRequiresRestartReason.Connection:
                    return BuiltInStrings.Instance.RESTART_LOST_CONNECTION;
                case SessionRequiresRestartReason.ProtoData:
                case SessionRequiresRestartReason.SimModified:
                    return BuiltInStrings.Instance.RESTART_SIM_MODIFIED;
                case SessionRequiresRestartReason.LanguageChange:
                    return BuiltInStrings.Instance.RESTART_LANGUAGUE_CHANGED;
                default:
                    return BuiltInStrings.Instance.RESTART_ERROR;
            }
        }

        /// <summary>
        /// The store's listing of the product (its price), or null when the store doesn't list it.
        /// </summary>
        public static ProductInfo GetInAppPurchaseProductInfo(string productId)
        {
            return BillingService.GetProductInfo(productId);
        }

        /// <summary>
        /// Starts buying the real-money item in the store; finished gets how it ended. Returns
        /// whether a purchase started (false: finished is never called). What was bought is
        /// granted by the server once it has checked the store's receipt, not here.
        /// </summary>
        public static bool ExecuteIAPShopItemPurchase(ProtoShopItem item, Action<ProtoShopItem.PurchaseStatus> finished = null)
        {
            if (item == null || !item.IsInAppPurchase)
            {
                return false;
            }

            return BillingService.StartPurchase(item.InAppPurchaseProductID, result =>
            {
                if (finished != null)
                {
                    finished(ToPurchaseStatus(result));
                }
            });
        }

        private static ProtoShopItem.PurchaseStatus ToPurchaseStatus(PurchaseResult result)
        {
            switch (result)
            {
                case PurchaseResult.Paid:
                    return ProtoShopItem.PurchaseStatus.Succeeded;
                case PurchaseResult.Canceled:
                    return ProtoShopItem.PurchaseStatus.Canceled;
                default:
                    return ProtoShopItem.PurchaseStatus.Failed;
            }
        }
    }
}
