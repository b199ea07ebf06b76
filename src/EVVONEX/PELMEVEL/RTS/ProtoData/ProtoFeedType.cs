/*
 * Describes one kind of feed item as data: Load fills its display, scoring, icon and quest fields
 * from a binary stream, in a fixed order, after the base proto's fields. Types flagged IsLocal add
 * their Id to one static list shared by all instances, which LocalFeedItemTypes exposes.
 * GetProtoFeedTypeByCategory and IsSubcategoryOf find or compare types by their category strings,
 * so Load must already have run on the loaded protos. Each of the many static ProtoId properties
 * resolves a named proto from RTSData.LoadedData on its first read. It keeps that Id in a matching
 * private static field, which later reads return.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using System.IO;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Category assigned to object to categorize it
    /// </summary>
    [ProtoDataCategoryName("feedtypes")]
    public class ProtoFeedType : ProtoBase
    {
        /// <summary>
        /// Primary grouping key. GetProtoFeedTypeByCategory matches it exactly and IsSubcategoryOf
        /// compares it. It stays null until Load assigns it.
        /// </summary>
        public string Category = null;

        /// <summary>
        /// SubCategory is optional field to further categorize
        /// </summary>
        public string SubCategory = null;

        /// <summary>
        /// Author-assigned score which is used to determine its score when sorted in feed
        /// </summary>
        public int StartScore = 0;

        /// <summary>
        /// How fast the score of this item decays over time
        /// </summary>
        public int DecayRate = 0;

        /// <summary>
        /// Determines how long the feed item stays visible
        /// 0 = always visisble
        /// >0 = varies
        /// </summary>
        public int Visibility = 0;

        /// <summary>
        /// Priority through which items in the feed are sorted
        ///
        /// </summary>
        public int Priority = 0;

        /// <summary>
        /// Numeric value read from the data in Load; nothing in this class interprets it.
        /// </summary>
        public int TypeID = 0;

        /// <summary>
        /// Feed text to display to user
        /// </summary>
        public LocalizedString FeedItemText = LocalizedString.Uninitialized;

        /// <summary>
        /// Background image for the feeditem
        /// </summary>
        public string BGImage = string.Empty;

        /// <summary>
        /// Icon image to show in the feed
        /// </summary>
        public string IconImage = string.Empty;

        /// <summary>
        /// Text associated with this icon (if any)
        /// </summary>
        public LocalizedString IconText = LocalizedString.Uninitialized;

        /// <summary>
        /// Visibility of the icon in the feed item
        /// </summary>
        public bool Hidden = false;

        /// <summary>
        /// Position to use for feed item icon
        /// </summary>
        public FVector3 IconPos = FVector3.Zero;

        /// <summary>
        /// Rotation to use for feed item icon
        /// </summary>
        public FVector3 IconRot = FVector3.Zero;

        /// <summary>
        /// Scale to use for feed item icon
        /// </summary>
        public FVector3 IconScale = FVector3.Zero;

        /// <summary>
        /// Quest to activate when this feed is clicked
        /// </summary>
        public ProtoId QuestToActivateUponClick = ProtoId.Null;

        /// <summary>
        /// Quest to check before showing this item in the feed
        /// </summary>
        public ProtoId ShowOnQuest = ProtoId.Null;

        /// <summary>
        /// Determines whether this feed item was generated locally rather than from the server
        /// </summary>
        public bool IsLocal = false;

        /// <summary>
        /// List of feeds
        /// </summary>
        private static List<ProtoId> mLocalFeedItemTypes = new List<ProtoId>();

        /// <summary>
        /// Local feed ids
        /// </summary>
        public static List<ProtoId> LocalFeedItemTypes { get { return mLocalFeedItemTypes; } }

        /// <summary>
        /// Animation Behavior Type to play when instantiating feed item
        /// </summary>
        public string ABMode = string.Empty;



        /// <summary>
        /// Falls back to Category when SubCategory is null or empty. For example, Category "Guild"
        /// with SubCategory "" yields "Guild", while SubCategory "Invite" yields "Invite".
        /// </summary>
        public string SubCategoryOrCategory
        {
            get
            {
                if (string.IsNullOrEmpty(SubCategory))
                {
                    return Category;
                }
                return SubCategory;
            }
        }

        /// <summary>
        /// The sequence of reads below is the binary layout of a feed type, so adding, removing or
        /// reordering a read shifts every later field and no longer matches the data being read.
        /// </summary>
        public override void Load( BinaryReader reader )
        {
            // Base fields come before this type's fields in the stream, so the base must consume
            // its part first.
            base.Load( reader );

            // BinaryReader.ReadString yields an empty string rather than null, so after Load,
            // Category and SubCategory are never null.
            Category = reader.ReadString();
            SubCategory = reader.ReadString();
            // These integers use a 7-bit variable-length encoding, so how many bytes each takes
            // depends on its value; a fixed-width read here would misalign the rest of the stream.
            StartScore = (int)reader.Read7BitEncodedInt32();
            DecayRate = (int)reader.Read7BitEncodedInt32();
            Visibility = (int)reader.Read7BitEncodedInt32();
            Priority = (int)reader.Read7BitEncodedInt32();
            TypeID = (int)reader.Read7BitEncodedInt32();
            // The localized strings load through their own Load, into the field values, rather
            // than through Read<T>.
            FeedItemText.Load( reader );
            BGImage = reader.ReadString();
            IconImage = reader.ReadString();
            IconText.Load( reader );
            IconPos = reader.Read<FVector3>();
            IconRot = reader.Read<FVector3>();
            IconScale = reader.Read<FVector3>();
            QuestToActivateUponClick = reader.Read<ProtoId>();
            // IsLocal sits between the click quest and ShowOnQuest in the stream, which differs
            // from the order the fields are declared in; only the read order matters.
            IsLocal = reader.ReadBoolean();
            ShowOnQuest = reader.Read<ProtoId>();
            ABMode = reader.ReadString();
            // Registration uses the inherited Id. The Contains check keeps one entry per Id when
            // the same type is loaded again. Nothing in this class removes entries, so a type that
            // later reloads with IsLocal false stays listed.
            if (IsLocal && !mLocalFeedItemTypes.Contains(Id))
            {
                mLocalFeedItemTypes.Add(Id);
            }
            // Hidden is the last value in this type's layout. Registration above reads no bytes,
            // so its position between reads does not affect the stream.
            Hidden = reader.ReadBoolean();

        }

        /// <summary>
        /// Get the protoFeedItemType that matches the given category and subCategory
        /// </summary>
        /// <param name="category"></param>
        /// <param name="subCategory"></param>
        /// <returns></returns>
        public static ProtoFeedType GetProtoFeedTypeByCategory(string category, string subCategory)
        {
            // A subCategory of exactly "a" is treated as no subcategory, so it matches types whose
            // SubCategory is empty.
            if (subCategory == "a")
            {
                subCategory = string.Empty;
            }
            // Linear scan over the loaded feed types, each cast to ProtoFeedType by the foreach.
            // The first type whose Category and SubCategory both equal the arguments (ordinal,
            // case-sensitive) is returned, and null if there is none. Loaded SubCategory values
            // are never null, so a null subCategory finds nothing.
            IList<ProtoBase> data = RTSData.LoadedData.GetProtoInstances<ProtoFeedType>( );
            foreach (ProtoFeedType proto in data)
            {
                if (proto.Category == category && proto.SubCategory == subCategory)
                {
                    return proto;
                }
            }
            return null;
        }

        /// <summary>
        /// Is proto feed type's category/subcategory equivalent to given passed in proto ID?
        /// </summary>
        /// <param name="id">protoId to parse and check against</param>
        /// <returns>A boolean for whether this proto is a subcategory of the given protoId</returns>
        public bool IsSubcategoryOf(ProtoId id)
        {
            // An id that resolves to another kind of proto, or to no proto, makes the as-cast null
            // and the result false.
            ProtoFeedType feedType = id.Proto as ProtoFeedType;
            if (feedType == null)
            {
                return false;
            }
            // Only Category is compared and SubCategory is ignored. Any two types sharing a
            // category count as subcategories of each other, and a type counts as a subcategory of
            // itself. this.Category must be non-null, which holds once Load has run.
            return this.Category.Equals(feedType.Category);
        }

        /// <summary>
        /// ProtoId for Quest unit upgrade to track that a user has upgraded a card
        /// </summary>
        public static ProtoId UnitUpgrade {
            // Lazy lookup: the first read asks RTSData.LoadedData for the feed type named
            // "UnitUpgrade" and keeps its Id in mUnitUpgrade, and later reads skip the lookup.
            // Nothing in this class resets the field, so reloading LoadedData does not refresh it.
            get {
                // If the resolved Id were itself null, this test would stay true and the lookup
                // would repeat on every read.
                if(mUnitUpgrade.IsNull) {
                    mUnitUpgrade = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("UnitUpgrade").Id;
                }
                return mUnitUpgrade;
            }
        }

        /// <summary>
        /// Same resolve-once pattern; as with most of these properties, the proto name looked up
        /// equals the property name.
        /// </summary>
        public static ProtoId UnitUpgradeRare {
            get {
                if(mUnitUpgradeRare.IsNull) {
                    mUnitUpgradeRare = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("UnitUpgradeRare").Id;
                }
                return mUnitUpgradeRare;
            }
        }
        public static ProtoId UnitUpgradeMax {
            get {
                if(mUnitUpgradeMax.IsNull) {
                    mUnitUpgradeMax = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("UnitUpgradeMax").Id;
                }
                return mUnitUpgradeMax;
            }
        }
        public static ProtoId TownCenterUpgrade {
            get {
                if(mTownCenterUpgrade.IsNull) {
                    mTownCenterUpgrade = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("TownCenterUpgrade").Id;
                }
                return mTownCenterUpgrade;
            }
        }
        public static ProtoId BuildingUpgrade {
            get {
                if(mBuildingUpgrade.IsNull) {
                    mBuildingUpgrade = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("BuildingUpgrade").Id;
                }
                return mBuildingUpgrade;
            }
        }
        public static ProtoId TempleUpgrade {
            get {
                if(mTempleUpgrade.IsNull) {
                    mTempleUpgrade = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("TempleUpgrade").Id;
                }
                return mTempleUpgrade;
            }
        }
        public static ProtoId RankUp {
            get {
                if(mRankUp.IsNull) {
                    mRankUp = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("RankUp").Id;
                }
                return mRankUp;
            }
        }
        public static ProtoId ReplayData {
            get {
                if(mReplayData.IsNull) {
                    mReplayData = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("ReplayData").Id;
                }
                return mReplayData;
            }
        }
        public static ProtoId LeaderboardRank {
            get {
                if(mLeaderboardRank.IsNull) {
                    mLeaderboardRank = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("LeaderboardRank").Id;
                }
                return mLeaderboardRank;
            }
        }
        public static ProtoId FeedQuest {
            get {
                if(mFeedQuest.IsNull) {
                    mFeedQuest = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("FeedQuest").Id;
                }
                return mFeedQuest;
            }
        }
        /// <summary>
        /// Here too the property and proto names are identical, underscore included.
        /// </summary>
        public static ProtoId AR_Avenged {
            get {
                if(mAR_Avenged.IsNull) {
                    mAR_Avenged = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("AR_Avenged").Id;
                }
                return mAR_Avenged;
            }
        }
        public static ProtoId AR_UnAvenged {
            get {
                if(mAR_UnAvenged.IsNull) {
                    mAR_UnAvenged = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("AR_UnAvenged").Id;
                }
                return mAR_UnAvenged;
            }
        }

        /// <summary>
        /// From here down, several properties look up names that differ from the property name.
        /// Always go by the string in the getter, not by the property.
        /// </summary>
        public static ProtoId SendGift {
            get {
                if(mSendGift.IsNull) {
                    mSendGift = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("SendGift").Id;
                }
                return mSendGift;
            }
        }

        public static ProtoId BattleResults {
            get {
                if(mBattleResults.IsNull) {
                    mBattleResults = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("BattleResults").Id;
                }
                return mBattleResults;
            }
        }

        public static ProtoId AvengeRequest {
            get {
                if(mAvengeRequest.IsNull) {
                    mAvengeRequest = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("AvengeRequest").Id;
                }
                return mAvengeRequest;
            }
        }

        public static ProtoId GuildInvite {
            get {
                if( mGuildInvite.IsNull ) {
                    mGuildInvite = RTSData.LoadedData.GetProtoObject<ProtoFeedType>( "GuildInvite" ).Id;
                }
                return mGuildInvite;
            }
        }

        public static ProtoId GuildMembership
        {
            get
            {
                if (mGuildMembership.IsNull)
                {
                    mGuildMembership = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildMembership").Id;
                }
                return mGuildMembership;
            }
        }

        public static ProtoId ConnectionChange {
            get {
                if(mConnectionChange.IsNull) {
                    mConnectionChange = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("ConnectionChange").Id;
                }
                return mConnectionChange;
            }
        }

        /// <summary>
        /// AddFriend resolves the proto named "CC_AddFriend", not "AddFriend"; the string must
        /// match the data, whatever the property is called.
        /// </summary>
        public static ProtoId AddFriend
        {
            get
            {
                if (mAddFriend.IsNull)
                {
                    mAddFriend = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CC_AddFriend").Id;
                }
                return mAddFriend;
            }
        }

        /// <summary>
        /// Likewise resolves "CC_GainFriend".
        /// </summary>
        public static ProtoId GainFriend
        {
            get
            {
                if (mGainFriend.IsNull)
                {
                    mGainFriend = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CC_GainFriend").Id;
                }
                return mGainFriend;
            }
        }

        /// <summary>
        /// Resolves "SE_GuildMembershipChangeRank", with a prefix, while the neighbouring guild
        /// membership properties use unprefixed names.
        /// </summary>
        public static ProtoId GuildMembershipChangeRank
        {
            get
            {
                if (mGuildMembershipChangeRank.IsNull)
                {
                    mGuildMembershipChangeRank = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("SE_GuildMembershipChangeRank").Id;
                }
                return mGuildMembershipChangeRank;
            }
        }

        public static ProtoId GuildMembershipNew
        {
            get
            {
                if (mGuildMembershipNew.IsNull)
                {
                    mGuildMembershipNew = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildMembershipNew").Id;
                }
                return mGuildMembershipNew;
            }
        }

        public static ProtoId GuildMembershipLeave
        {
            get
            {
                if (mGuildMembershipLeave.IsNull)
                {
                    mGuildMembershipLeave = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildMembershipLeave").Id;
                }
                return mGuildMembershipLeave;
            }
        }

        public static ProtoId GuildMembershipKick
        {
            get
            {
                if (mGuildMembershipKick.IsNull)
                {
                    mGuildMembershipKick = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildMembershipKick").Id;
                }
                return mGuildMembershipKick;
            }
        }

        public static ProtoId GuildInviteSent
        {
            get
            {
                if (mGuildInviteSent.IsNull)
                {
                    mGuildInviteSent = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildInviteSent").Id;
                }
                return mGuildInviteSent;
            }
        }

        public static ProtoId GuildInviteAccepted
        {
            get
            {
                if (mGuildInviteAccepted.IsNull)
                {
                    mGuildInviteAccepted = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildInviteAccepted").Id;
                }
                return mGuildInviteAccepted;
            }
        }

        public static ProtoId GuildInviteDeclined
        {
            get
            {
                if (mGuildInviteDeclined.IsNull)
                {
                    mGuildInviteDeclined = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("GuildInviteDeclined").Id;
                }
                return mGuildInviteDeclined;
            }
        }

        /// <summary>
        /// The CO-prefixed properties put an underscore after the prefix in the looked-up name; for
        /// example, COYouWereAttacked resolves "CO_YouWereAttacked".
        /// </summary>
        public static ProtoId COYouWereAttacked
        {
            get
            {
                if (mCOYouWereAttacked.IsNull)
                {
                    mCOYouWereAttacked = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_YouWereAttacked").Id;
                }
                return mCOYouWereAttacked;
            }
        }

        public static ProtoId COYouDefeated
        {
            get
            {
                if (mCOYouDefeated.IsNull)
                {
                    mCOYouDefeated = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_YouDefeated").Id;
                }
                return mCOYouDefeated;
            }
        }

        public static ProtoId COYouLostAgainst
        {
            get
            {
                if (mCOYouLostAgainst.IsNull)
                {
                    mCOYouLostAgainst = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_YouLostAgainst").Id;
                }
                return mCOYouLostAgainst;
            }
        }

        public static ProtoId CODefeatedBy
        {
            get
            {
                if (mCODefeatedBy.IsNull)
                {
                    mCODefeatedBy = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_DefeatedBy").Id;
                }
                return mCODefeatedBy;
            }
        }

        public static ProtoId CODefendedAgainst
        {
            get
            {
                if (mCODefendedAgainst.IsNull)
                {
                    mCODefendedAgainst = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_DefendedAgainst").Id;
                }
                return mCODefendedAgainst;
            }
        }

        public static ProtoId COAvengedBy
        {
            get
            {
                if (mCOAvengedBy.IsNull)
                {
                    mCOAvengedBy = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_AvengedBy").Id;
                }
                return mCOAvengedBy;
            }
        }

        public static ProtoId COReachedLevel
        {
            get
            {
                if (mCOReachedLevel.IsNull)
                {
                    mCOReachedLevel = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_ReachedLevel").Id;
                }
                return mCOReachedLevel;
            }
        }

        public static ProtoId COSentGiftToFriendsAndGuildmates
        {
            get
            {
                if (mCOSentGiftToFriendsAndGuildmates.IsNull)
                {
                    mCOSentGiftToFriendsAndGuildmates = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_SentGiftToFriendsAndGuildmates").Id;
                }
                return mCOSentGiftToFriendsAndGuildmates;
            }
        }

        public static ProtoId COSentGiftToFriends
        {
            get
            {
                if (mCOSentGiftToFriends.IsNull)
                {
                    mCOSentGiftToFriends = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_SentGiftToFriends").Id;
                }
                return mCOSentGiftToFriends;
            }
        }

        public static ProtoId COSentGiftToGuildmates
        {
            get
            {
                if (mCOSentGiftToGuildmates.IsNull)
                {
                    mCOSentGiftToGuildmates = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_SentGiftToGuildmates").Id;
                }
                return mCOSentGiftToGuildmates;
            }
        }

        public static ProtoId COBattleResultsDefeated
        {
            get
            {
                if (mCOBattleResultsDefeated.IsNull)
                {
                    mCOBattleResultsDefeated = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_BattleResultsDefeated").Id;
                }
                return mCOBattleResultsDefeated;
            }
        }

        public static ProtoId COBattleResultsDefeatedBy
        {
            get
            {
                if (mCOBattleResultsDefeatedBy.IsNull)
                {
                    mCOBattleResultsDefeatedBy = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_BattleResultsDefeatedBy").Id;
                }
                return mCOBattleResultsDefeatedBy;
            }
        }

        public static ProtoId COReachedPlayerRank
        {
            get
            {
                if (mCOReachedPlayerRank.IsNull)
                {
                    mCOReachedPlayerRank = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_ReachedPlayerRank").Id;
                }
                return mCOReachedPlayerRank;
            }
        }

        public static ProtoId COReachedLeaderboardRank
        {
            get
            {
                if (mCOReachedLeaderboardRank.IsNull)
                {
                    mCOReachedLeaderboardRank = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_ReachedLeaderboardRank").Id;
                }
                return mCOReachedLeaderboardRank;
            }
        }

        public static ProtoId COTempleUpgrade
        {
            get
            {
                if (mCOTempleUpgrade.IsNull)
                {
                    mCOTempleUpgrade = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_TempleUpgrade").Id;
                }
                return mCOTempleUpgrade;
            }
        }

        public static ProtoId COUnitUnlocked
        {
            get
            {
                if (mCOUnitUnlocked.IsNull)
                {
                    mCOUnitUnlocked = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_UnitUnlocked").Id;
                }
                return mCOUnitUnlocked;
            }
        }

        public static ProtoId COUnitReachedLevel
        {
            get
            {
                if (mCOUnitReachedLevel.IsNull)
                {
                    mCOUnitReachedLevel = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_UnitReachedLevel").Id;
                }
                return mCOUnitReachedLevel;
            }
        }

        public static ProtoId COBattleReplay
        {
            get
            {
                if (mCOBattleReplay.IsNull)
                {
                    mCOBattleReplay = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_BattleReplay").Id;
                }
                return mCOBattleReplay;
            }
        }

        /// <summary>
        /// COMyTownAttackedAvenge and COMyTownAttackedAvenged differ by one letter and resolve
        /// different protos, so mixing them up still compiles.
        /// </summary>
        public static ProtoId COMyTownAttackedAvenge
        {
            get
            {
                if (mCOMyTownAttackedAvenge.IsNull)
                {
                    mCOMyTownAttackedAvenge = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_MyTownAttackedAvenge").Id;
                }
                return mCOMyTownAttackedAvenge;
            }
        }

        public static ProtoId COMyTownAttackedAvenged
        {
            get
            {
                if (mCOMyTownAttackedAvenged.IsNull)
                {
                    mCOMyTownAttackedAvenged = RTSData.LoadedData.GetProtoObject<ProtoFeedType>("CO_MyTownAttackedAvenged").Id;
                }
                return mCOMyTownAttackedAvenged;
            }
        }

        /// <summary>
        /// Caches behind the lazy properties, one per property. Each holds its default value until
        /// its property is first read, and is then shared by every caller.
        /// </summary>
        private static ProtoId mUnitUpgrade;
        private static ProtoId mUnitUpgradeRare;
        private static ProtoId mUnitUpgradeMax;
        private static ProtoId mTownCenterUpgrade;
        private static ProtoId mBuildingUpgrade;
        private static ProtoId mTempleUpgrade;
        private static ProtoId mRankUp;
        private static ProtoId mReplayData;
        private static ProtoId mLeaderboardRank;
        private static ProtoId mFeedQuest;
        private static ProtoId mAR_Avenged;
        private static ProtoId mAR_UnAvenged;

        /// <summary>
        /// Fields pair with properties by name: for example, mAddFriend backs AddFriend even though
        /// it holds the Id of the "CC_AddFriend" proto.
        /// </summary>
        private static ProtoId mSendGift;
        private static ProtoId mBattleResults;
        private static ProtoId mAvengeRequest;
        private static ProtoId mGuildInvite;
        private static ProtoId mGuildMembership;
        private static ProtoId mConnectionChange;
        private static ProtoId mAddFriend;
        private static ProtoId mGainFriend;
        private static ProtoId mGuildMembershipChangeRank;
        private static ProtoId mGuildMembershipNew;
        private static ProtoId mGuildMembershipLeave;
        private static ProtoId mGuildMembershipKick;
        private static ProtoId mGuildInviteSent;
        private static ProtoId mGuildInviteAccepted;
        private static ProtoId mGuildInviteDeclined;
        /// <summary>
        /// Caches for the CO-prefixed properties.
        /// </summary>
        private static ProtoId mCOYouWereAttacked;
        private static ProtoId mCOYouDefeated;
        private static ProtoId mCOYouLostAgainst;
        private static ProtoId mCODefeatedBy;
        private static ProtoId mCODefendedAgainst;
        private static ProtoId mCOAvengedBy;
        private static ProtoId mCOReachedLevel;
        private static ProtoId mCOSentGiftToFriendsAndGuildmates;
        private static ProtoId mCOSentGiftToFriends;
        private static ProtoId mCOSentGiftToGuildmates;
        private static ProtoId mCOBattleResultsDefeated;
        private static ProtoId mCOBattleResultsDefeatedBy;
        private static ProtoId mCOReachedPlayerRank;
        private static ProtoId mCOReachedLeaderboardRank;
        private static ProtoId mCOTempleUpgrade;
        private static ProtoId mCOUnitUnlocked;
        private static ProtoId mCOUnitReachedLevel;
        private static ProtoId mCOBattleReplay;
        private static ProtoId mCOMyTownAttackedAvenge;
        private static ProtoId mCOMyTownAttackedAvenged;


    }
}
