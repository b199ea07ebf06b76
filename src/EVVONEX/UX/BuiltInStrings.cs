/*
 * Holds one shared set of built-in UI messages as public LocalizedString fields, each seeded from
 * a raw English default. The static Instance property lazily creates the shared object, but that
 * object's fields stay unassigned until InitStrings runs, which only Initialize and Parse call.
 * After initialization, UpdateBuiltInStrings passes every field to UpdateString so each one can
 * refresh its text. The required order is: Initialize (or assign a Parse result through the
 * Instance setter), then UpdateBuiltInStrings as often as needed. Parse builds an independent,
 * filled instance and does not touch the shared one.
 */
namespace EVVONEX.UX
{
    using System;
    using EVVONEX.Core.Localization;

    /// <summary>
    /// String resource, these strings are put down here as readonly variables for a couple of reasons:
    /// 1) Speed-- the strings no longer have to be retrieved from the string table each time one of the strings is used
    /// 2) Ease of use -- the strings can be accessed by just referring to their name, and using Intellisense to show the options available
    /// It is important that all strings that are used in code be put here because the update function in this file calls "UpdateString()" on
    /// each string in this file each time a new strings file gets sucked down
    /// </summary>
    public sealed class BuiltInStrings
    {
        /// <summary>
        /// Every field below is assigned only in InitStrings and refreshed only in
        /// UpdateBuiltInStrings. Adding a message means adding a field here, an assignment in
        /// InitStrings and an UpdateString call in UpdateBuiltInStrings. Leaving out the assignment
        /// leaves the field unassigned; leaving out the update call means UpdateString is never
        /// called on it. The fields are public and writable, so any caller can replace one
        /// directly.
        /// </summary>
        public LocalizedString EMPTY_STRING;
        public LocalizedString TAP_TO_PLAY;
        public LocalizedString APP_NAME;
        public LocalizedString ERROR;
        public LocalizedString BANNED;
        public LocalizedString BANNED_DESCRIPTION;
        public LocalizedString CONNECT_FAILED;
        public LocalizedString UNSUPPORTED_VERSION;
        public LocalizedString VERSION_OUTDATED_MSG;
        public LocalizedString RESTART_LOST_CONNECTION;
        public LocalizedString RESTART_OOS;
        public LocalizedString RESTART_ERROR;
        public LocalizedString RESTART_SIM_MODIFIED;
        public LocalizedString RESTART_LANGUAGUE_CHANGED;
        public LocalizedString BUTTON_OK;
        public LocalizedString BUTTON_CANCEL;
        public LocalizedString BUTTON_TRY_AGAIN;
        public LocalizedString CONNECTING;
        public LocalizedString PROTODATA_VERSION_OUTDATED_MSG;
        public LocalizedString GO_TO_STORE;
        public LocalizedString UNABLE_TO_DOWNLOAD_CONTENT;
        public LocalizedString FEEDBACK_SUBJECT;
        public LocalizedString FEEDBACK_DEFAULT_MESSAGE;
        public LocalizedString AUTHENTICATION_FAILED;
        public LocalizedString DOWNLOAD_PROMPT_TITLE;
        public LocalizedString DOWNLOAD_PROMPT_MESSAGE_1;
        public LocalizedString DOWNLOAD_PROMPT_MESSAGE_2;
        public LocalizedString DOWNLOAD_STATUS_MESSAGE;
        public LocalizedString DOWNLOAD_PROTODATA_STATUS_MESSAGE;
        public LocalizedString DISK_FULL_MESSAGE;
        public LocalizedString UNPACKING_ASSETS;
        public LocalizedString PROCESSING_ASSETS;
        public LocalizedString NOTIFICATION_FULL_RESOURCE;
        public LocalizedString NOTIFICATION_FULL_STAMINA;
        public LocalizedString NOTIFICATION_INACTIVE_ONE_DAY;
        public LocalizedString NOTIFICATION_INACTIVE_ONE_WEEK;
        public LocalizedString NOTIFICATION_ALERT_ACTION;
        public LocalizedString NOTIFICATION_CONSTRUCTION_FINISHED;
        public LocalizedString NOTIFICATION_BUILDING_FINISHED;
        public LocalizedString NOTIFICATION_CARDPACK_UNLOCKED;
        public LocalizedString NOTIFICATION_NO_CARDPACK_UNLOCKING;
        public LocalizedString NOTIFICATION_GET_MORE_CARDPACKS;
        public LocalizedString NOTIFICATION_DAILY_REWARD_READY;
        public LocalizedString NOTIFICATION_DAILY_REWARD_MISSED;
        public LocalizedString GAMESTATE_ALREADY_EXISTS;
        public LocalizedString BUTTON_USE_LOCAL;
        public LocalizedString BUTTON_USE_SYNCED;
        public LocalizedString GAMESTATE_CONTINUE_CONFIRM;
        public LocalizedString GAMESTATE_SYNC_CONFIRM;
        public LocalizedString BUTTON_YES;
        public LocalizedString BUTTON_NO;
        public LocalizedString LOADINGBARPREFIX;
        public LocalizedString GAMEAWAKE;
        public LocalizedString DOWNLOADING;
        public LocalizedString DOWNLOADING25;
        public LocalizedString DOWNLOADING50;
        public LocalizedString DOWNLOADING75;
        public LocalizedString PROCESSINGASSETS;
        public LocalizedString UNPACKINGASSETS;
        public LocalizedString DOWNLOADINGGAMEDATA;
        public LocalizedString INITIALSCENE;
        public LocalizedString LOCALPROTODATA;
        public LocalizedString LOGIN;
        public LocalizedString POSTLOGIN;
        public LocalizedString PRELOADING;
        public LocalizedString GETTING_GAME_FEED;
        public LocalizedString RETICULATING_SPLINES;
        public LocalizedString ALMOST_THERE;
        public LocalizedString FINISHED;
        public LocalizedString OFF;
        public LocalizedString HIGH;
        public LocalizedString MED;
        public LocalizedString LOW;
        public LocalizedString SESSION_INIT_ERROR;
        public LocalizedString SESSION_INVALID_VERSION_ERROR;
        public LocalizedString RAVE_INIT_ERROR;
        public LocalizedString MYTHIC_RIVALS_MIGRATION;
        public LocalizedString MYTHIC_RIVALS_MIGRATION_HEADER;

        /// <summary>
        /// Backing store for Instance and Initialize. It is shared by every caller of the class,
        /// and the getter and Initialize create it on first use.
        /// </summary>
        private static BuiltInStrings sInstance;

        /// <summary>
        /// Leaves every message field unassigned. A usable object needs InitStrings, which runs
        /// through Initialize on the shared instance or through Parse on a new one.
        /// </summary>
        public BuiltInStrings()
        {
        }

        /// <summary>
        /// The getter creates an empty instance on first access but does not call InitStrings.
        /// Reading a message through Instance before Initialize therefore sees unassigned fields.
        /// The setter can install a Parse result; assigning null makes the next get create a fresh,
        /// unfilled instance.
        /// </summary>
        public static BuiltInStrings Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new BuiltInStrings();
                }
                return sInstance;
            }
            set
            {
                sInstance = value;
            }
        }

        /// <summary>
        /// Reuses an existing shared instance instead of replacing it, so code holding the Instance
        /// reference keeps seeing the same object. Each call reruns InitStrings, which reassigns
        /// every field from its raw default, including fields that an earlier UpdateBuiltInStrings
        /// call refreshed.
        /// </summary>
        public static void Initialize()
        {
            if (sInstance == null)
            {
                sInstance = new BuiltInStrings();
            }
            sInstance.InitStrings();
        }

        /// <summary>
        /// Each assignment is independent, so their order does not matter. Every field except
        /// EMPTY_STRING comes from CreateFromRaw with a hard-coded English default; EMPTY_STRING
        /// takes LocalizedString.Empty instead.
        /// </summary>
        private void InitStrings()
        {
            EMPTY_STRING = LocalizedString.Empty;
            TAP_TO_PLAY = LocalizedString.CreateFromRaw("Tap To Play");
            APP_NAME = LocalizedString.CreateFromRaw("Anvil");
            ERROR = LocalizedString.CreateFromRaw("Attention");
            BANNED = LocalizedString.CreateFromRaw("Banned");
            BANNED_DESCRIPTION = LocalizedString.CreateFromRaw("This account has been banned.");
            CONNECT_FAILED = LocalizedString.CreateFromRaw("Failed to connect to the server. Check your connection and try again.");
            UNSUPPORTED_VERSION = LocalizedString.CreateFromRaw("Unsupported Version");
            VERSION_OUTDATED_MSG = LocalizedString.CreateFromRaw("Your client version is out of date. Update to the latest version.");
            RESTART_LOST_CONNECTION = LocalizedString.CreateFromRaw("You lost connection to the server. Tap OK to restart.");
            RESTART_OOS = LocalizedString.CreateFromRaw("An error was received. Tap OK to restart.");
            RESTART_ERROR = LocalizedString.CreateFromRaw("An error has occurred. Tap OK to restart.");
            RESTART_SIM_MODIFIED = LocalizedString.CreateFromRaw("Anvil just got better! Please restart to continue playing.");
            RESTART_LANGUAGUE_CHANGED = LocalizedString.CreateFromRaw("Changing language! Please restart to continue playing.");
            BUTTON_OK = LocalizedString.CreateFromRaw("OK");
            BUTTON_CANCEL = LocalizedString.CreateFromRaw("Cancel");
            BUTTON_TRY_AGAIN = LocalizedString.CreateFromRaw("Try Again");
            CONNECTING = LocalizedString.CreateFromRaw("Connecting");
            PROTODATA_VERSION_OUTDATED_MSG = LocalizedString.CreateFromRaw("Anvil just got better!");
            GO_TO_STORE = LocalizedString.CreateFromRaw("Store");
            UNABLE_TO_DOWNLOAD_CONTENT = LocalizedString.CreateFromRaw("Unable to download content. Please try again later.");
            FEEDBACK_SUBJECT = LocalizedString.CreateFromRaw("Feedback");
            FEEDBACK_DEFAULT_MESSAGE = LocalizedString.CreateFromRaw("Enter message");
            AUTHENTICATION_FAILED = LocalizedString.CreateFromRaw("Authentication Failed. Press OK to restart.");
            DOWNLOAD_PROMPT_TITLE = LocalizedString.CreateFromRaw("Starting Download");
            // This text and DOWNLOAD_PROMPT_MESSAGE_2 are two halves of one sentence with the
            // download size placed between them. The trailing space here and the leading space in
            // the second half keep the words apart. For example, the halves around 25 read
            // "…approximately 25 MB of data.…"
            DOWNLOAD_PROMPT_MESSAGE_1 = LocalizedString.CreateFromRaw("Updates are here!  We are about to download approximately ");
            DOWNLOAD_PROMPT_MESSAGE_2 = LocalizedString.CreateFromRaw(" MB of data.  Consider connecting to WiFi first if you are on a limited data plan.");
            // Composite-format text with two slots. If the text is formatted with 12 and 40, the
            // result is "LOADING... (12MB/40MB)": {0} takes the first value and {1} the second.
            DOWNLOAD_STATUS_MESSAGE = LocalizedString.CreateFromRaw("LOADING... ({0}MB/{1}MB)");
            DOWNLOAD_PROTODATA_STATUS_MESSAGE = LocalizedString.CreateFromRaw("DOWNLOADING GAME DATA");
            DISK_FULL_MESSAGE = LocalizedString.CreateFromRaw("There is not enough space to download this content. You can manage your storage using the Settings app.");
            UNPACKING_ASSETS = LocalizedString.CreateFromRaw("UNPACKING CONTENT");
            PROCESSING_ASSETS = LocalizedString.CreateFromRaw("PROCESSING CONTENT");
            // The single {0} slot takes the name of the resource, for example "You've got some
            // gold ready to collect!…" when formatted with "gold".
            NOTIFICATION_FULL_RESOURCE = LocalizedString.CreateFromRaw("You've got some {0} ready to collect! Don't let any go to waste!");
            NOTIFICATION_FULL_STAMINA = LocalizedString.CreateFromRaw("Your food has been fully replenished. To battle!");
            NOTIFICATION_INACTIVE_ONE_DAY = LocalizedString.CreateFromRaw("Don't lose your place in line to Olympus! Get back to fighting!");
            NOTIFICATION_INACTIVE_ONE_WEEK = LocalizedString.CreateFromRaw("Make your mark in the Odyssey. Get back into the fight!");
            NOTIFICATION_ALERT_ACTION = LocalizedString.CreateFromRaw("Play");
            // Here and in NOTIFICATION_BUILDING_FINISHED, the {0} slot takes the name of the
            // structure.
            NOTIFICATION_CONSTRUCTION_FINISHED = LocalizedString.CreateFromRaw("Your {0} finished construction!");
            NOTIFICATION_BUILDING_FINISHED = LocalizedString.CreateFromRaw("Your {0} finished upgrading!");
            NOTIFICATION_CARDPACK_UNLOCKED = LocalizedString.CreateFromRaw("Your Battle Chest is ready to open!");
            NOTIFICATION_NO_CARDPACK_UNLOCKING = LocalizedString.CreateFromRaw("Oh no! You forgot to unlock a Battle Chest!");
            NOTIFICATION_GET_MORE_CARDPACKS = LocalizedString.CreateFromRaw("You don't have any Battle Chests!  Battle now to earn more!");
            NOTIFICATION_DAILY_REWARD_READY = LocalizedString.CreateFromRaw("You've got a Daily Reward ready to collect!");
            NOTIFICATION_DAILY_REWARD_MISSED = LocalizedString.CreateFromRaw("Don't forget to collect your Daily Reward!");
            // Two slots. {0} is the level of the player synced to the account and {1} is the level
            // of the player on this device, for example 12 and 5 give "…a Level 12 player
            // synced…with the Level 5 player from this device." BUTTON_USE_SYNCED ("Restore") and
            // BUTTON_USE_LOCAL ("Replace") are the two choices this text names.
            GAMESTATE_ALREADY_EXISTS = LocalizedString.CreateFromRaw("We found a Level {0} player synced to your account. You may 'Restore' your synced progress, or 'Replace' it with the Level {1} player from this device.");
            BUTTON_USE_LOCAL = LocalizedString.CreateFromRaw("Replace");
            BUTTON_USE_SYNCED = LocalizedString.CreateFromRaw("Restore");
            // {0} is the level being replaced and {1} is the level that replaces it. Swapping the
            // arguments would reverse the meaning of the question.
            GAMESTATE_CONTINUE_CONFIRM = LocalizedString.CreateFromRaw("Are you sure you want to replace your Level {0} player with the newer Level {1} player?");
            // Only one slot, {0}, takes the level of the synced player being restored.
            GAMESTATE_SYNC_CONFIRM = LocalizedString.CreateFromRaw("Awesome, welcome back! So... you want to restore your Level {0} player account, right?");
            BUTTON_YES = LocalizedString.CreateFromRaw("Yes");
            BUTTON_NO = LocalizedString.CreateFromRaw("No");
            // The single {0} slot is filled inside the parentheses, for example "LOADING... (42)"
            // when formatted with 42.
            LOADINGBARPREFIX = LocalizedString.CreateFromRaw("LOADING... ({0})");
            // From here through PRELOADING, each raw default is the same text as its field name
            // rather than a readable sentence.
            GAMEAWAKE = LocalizedString.CreateFromRaw("GAMEAWAKE");
            DOWNLOADING = LocalizedString.CreateFromRaw("DOWNLOADING");
            DOWNLOADING25 = LocalizedString.CreateFromRaw("DOWNLOADING25");
            DOWNLOADING50 = LocalizedString.CreateFromRaw("DOWNLOADING50");
            DOWNLOADING75 = LocalizedString.CreateFromRaw("DOWNLOADING75");
            PROCESSINGASSETS = LocalizedString.CreateFromRaw("PROCESSINGASSETS");
            UNPACKINGASSETS = LocalizedString.CreateFromRaw("UNPACKINGASSETS");
            DOWNLOADINGGAMEDATA = LocalizedString.CreateFromRaw("DOWNLOADINGGAMEDATA");
            INITIALSCENE = LocalizedString.CreateFromRaw("INITIALSCENE");
            LOCALPROTODATA = LocalizedString.CreateFromRaw("LOCALPROTODATA");
            LOGIN = LocalizedString.CreateFromRaw("LOGIN");
            POSTLOGIN = LocalizedString.CreateFromRaw("POSTLOGIN");
            PRELOADING = LocalizedString.CreateFromRaw("PRELOADING");
            GETTING_GAME_FEED = LocalizedString.CreateFromRaw("GETTING GAME FEED");
            RETICULATING_SPLINES = LocalizedString.CreateFromRaw("RETICULATING SPLINES");
            ALMOST_THERE = LocalizedString.CreateFromRaw("ALMOST THERE");
            FINISHED = LocalizedString.CreateFromRaw("FINISHED");
            // OFF, HIGH, MED and LOW are short option labels, kept in title case unlike the
            // uppercase loading-stage texts above.
            OFF = LocalizedString.CreateFromRaw("Off");
            HIGH = LocalizedString.CreateFromRaw("High");
            MED = LocalizedString.CreateFromRaw("Med");
            LOW = LocalizedString.CreateFromRaw("Low");
            SESSION_INIT_ERROR = LocalizedString.CreateFromRaw("Session Init Error");
            SESSION_INVALID_VERSION_ERROR = LocalizedString.CreateFromRaw("Please update this game to the latest version.");
            RAVE_INIT_ERROR = LocalizedString.CreateFromRaw("Can not connect to the Server. Please try again later");
            // This text contains <br> markup between its phrases, so it relies on the display
            // splitting lines at those tags rather than showing them literally.
            MYTHIC_RIVALS_MIGRATION = LocalizedString.CreateFromRaw("Anvil: War of Heroes is no longer supported.<br>For a new experience, check out<br>Mythic Rivals<br>in the app store.");
            MYTHIC_RIVALS_MIGRATION_HEADER = LocalizedString.CreateFromRaw("Farewell");
        }

        /// <summary>
        /// Calls UpdateString on each field, in the order they are declared. It does not assign
        /// fields, so it needs InitStrings to have run on this instance first; on the shared
        /// instance that means calling Initialize beforehand. A field missing from this list never
        /// has UpdateString called on it.
        /// </summary>
        public void UpdateBuiltInStrings()
        {
            // EMPTY_STRING is included like every other field, so it is passed to UpdateString
            // even though InitStrings sets it to LocalizedString.Empty rather than to a raw text.
            EMPTY_STRING.UpdateString();
            TAP_TO_PLAY.UpdateString();
            APP_NAME.UpdateString();
            ERROR.UpdateString();
            BANNED.UpdateString();
            BANNED_DESCRIPTION.UpdateString();
            CONNECT_FAILED.UpdateString();
            UNSUPPORTED_VERSION.UpdateString();
            VERSION_OUTDATED_MSG.UpdateString();
            RESTART_LOST_CONNECTION.UpdateString();
            RESTART_OOS.UpdateString();
            RESTART_ERROR.UpdateString();
            RESTART_SIM_MODIFIED.UpdateString();
            RESTART_LANGUAGUE_CHANGED.UpdateString();
            BUTTON_OK.UpdateString();
            BUTTON_CANCEL.UpdateString();
            BUTTON_TRY_AGAIN.UpdateString();
            CONNECTING.UpdateString();
            PROTODATA_VERSION_OUTDATED_MSG.UpdateString();
            GO_TO_STORE.UpdateString();
            UNABLE_TO_DOWNLOAD_CONTENT.UpdateString();
            FEEDBACK_SUBJECT.UpdateString();
            FEEDBACK_DEFAULT_MESSAGE.UpdateString();
            AUTHENTICATION_FAILED.UpdateString();
            DOWNLOAD_PROMPT_TITLE.UpdateString();
            DOWNLOAD_PROMPT_MESSAGE_1.UpdateString();
            DOWNLOAD_PROMPT_MESSAGE_2.UpdateString();
            DOWNLOAD_STATUS_MESSAGE.UpdateString();
            DOWNLOAD_PROTODATA_STATUS_MESSAGE.UpdateString();
            DISK_FULL_MESSAGE.UpdateString();
            UNPACKING_ASSETS.UpdateString();
            PROCESSING_ASSETS.UpdateString();
            NOTIFICATION_FULL_RESOURCE.UpdateString();
            NOTIFICATION_FULL_STAMINA.UpdateString();
            NOTIFICATION_INACTIVE_ONE_DAY.UpdateString();
            NOTIFICATION_INACTIVE_ONE_WEEK.UpdateString();
            NOTIFICATION_ALERT_ACTION.UpdateString();
            NOTIFICATION_CONSTRUCTION_FINISHED.UpdateString();
            NOTIFICATION_BUILDING_FINISHED.UpdateString();
            NOTIFICATION_CARDPACK_UNLOCKED.UpdateString();
            NOTIFICATION_NO_CARDPACK_UNLOCKING.UpdateString();
            NOTIFICATION_GET_MORE_CARDPACKS.UpdateString();
            NOTIFICATION_DAILY_REWARD_READY.UpdateString();
            NOTIFICATION_DAILY_REWARD_MISSED.UpdateString();
            GAMESTATE_ALREADY_EXISTS.UpdateString();
            BUTTON_USE_LOCAL.UpdateString();
            BUTTON_USE_SYNCED.UpdateString();
            GAMESTATE_CONTINUE_CONFIRM.UpdateString();
            GAMESTATE_SYNC_CONFIRM.UpdateString();
            BUTTON_YES.UpdateString();
            BUTTON_NO.UpdateString();
            LOADINGBARPREFIX.UpdateString();
            GAMEAWAKE.UpdateString();
            DOWNLOADING.UpdateString();
            DOWNLOADING25.UpdateString();
            DOWNLOADING50.UpdateString();
            DOWNLOADING75.UpdateString();
            PROCESSINGASSETS.UpdateString();
            UNPACKINGASSETS.UpdateString();
            DOWNLOADINGGAMEDATA.UpdateString();
            INITIALSCENE.UpdateString();
            LOCALPROTODATA.UpdateString();
            LOGIN.UpdateString();
            POSTLOGIN.UpdateString();
            PRELOADING.UpdateString();
            GETTING_GAME_FEED.UpdateString();
            RETICULATING_SPLINES.UpdateString();
            ALMOST_THERE.UpdateString();
            FINISHED.UpdateString();
            OFF.UpdateString();
            HIGH.UpdateString();
            MED.UpdateString();
            LOW.UpdateString();
            SESSION_INIT_ERROR.UpdateString();
            SESSION_INVALID_VERSION_ERROR.UpdateString();
            RAVE_INIT_ERROR.UpdateString();
            MYTHIC_RIVALS_MIGRATION.UpdateString();
            MYTHIC_RIVALS_MIGRATION_HEADER.UpdateString();
        }

        /// <summary>
        /// Takes no input. It creates a new instance and fills every field with its raw default.
        /// The result is not stored in sInstance, so it becomes the shared set only when a caller
        /// assigns it through the Instance setter.
        /// </summary>
        public static BuiltInStrings Parse()
        {
            // A fresh object is used instead of sInstance, so building this set leaves the shared
            // instance and its current texts unchanged.
            BuiltInStrings strings = new BuiltInStrings();
            strings.InitStrings();
            return strings;
        }
    }
}
