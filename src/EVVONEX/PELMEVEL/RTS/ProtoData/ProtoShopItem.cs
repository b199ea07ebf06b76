/*
 * Describes one shop entry loaded from binary proto data, and decides which entries a player is
 * shown. GetFilteredShopItems walks every loaded shop item and drops, in this order, items outside
 * the requested category, rotating items not in the builder sim's current rotation, items whose
 * FTUEOnly flag does not match the player's FTUE state, and items failing PassesUserCriteria. It
 * then sorts what is left by Priority and then Id. The in-app purchase properties and
 * MatchesAnyPlatformProductId link an item to store product ids. Load fills every field from a
 * stream in one fixed read order.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
[ProtoDataCategoryName("shop_item")]
public sealed class ProtoShopItem : ProtoBase
{
/// <summary>
/// Load casts a stored integer to this enum, so the order of the members fixes their stored values;
/// reordering or inserting members changes how existing data is read.
/// </summary>
public enum ProtoShopItemType
{
connections,
resource,
resource_percentage,
randomtable,
chest,
card,
boost,
}

/// <summary>
/// Also cast from a stored integer in Load; IsInAppPurchase depends on the IAP member.
/// </summary>
public enum ProtoShopItemCostType
{
IAP,
resource,
free,
}

/// <summary>
/// Read from a stored integer in Load like the other enums, so the order of the members must stay
/// the same.
/// </summary>
public enum ProtoShopRecipient
{
self,
friends,
guild,
friends_and_guild,
}

public enum PurchaseStatus : int
{
Succeeded,
Failed,
Canceled
}

public string IconName;

public EVVONEX.Core.Localization.LocalizedString FriendlyName = EVVONEX.Core.Localization.LocalizedString.Uninitialized;
public EVVONEX.Core.Localization.LocalizedString FriendlyDesc = EVVONEX.Core.Localization.LocalizedString.Uninitialized;

public ProtoId ProtoId;
public ProtoId Category;
public int Priority = System.Int32.MaxValue; // default to last

/// <summary>
/// Inclusive player level range, tested last in PassesUserCriteria; Load overwrites both defaults
/// with stored values.
/// </summary>
public int MinPlayerLevel = 0;
public int MaxPlayerLevel = Int32.MaxValue;

public ProtoShopItemType Type;
public ProtoShopRecipient Recipient;
public int Quantity;
public ProtoShopItemCostType CostType;
public ProtoResource CostResource;
public EVVONEX.Core.Math.FixedPointNumber CostAmount;
public bool Boolean1;
public int Value1;
public int Value2;
public bool FTUEOnly; // Only true when this should be self promoted to FTUE players
/// <summary>
/// PassesUserCriteria checks each temple, spend and league limit, and PurchaseLimit, only when it
/// is greater than zero; a value of zero or below turns that rule off.
/// </summary>
public int MinTempleLevel;
public int MaxTempleLevel;
/// <summary>
/// Compared with builderSim.SimStats.IAPCurrencySpent: spend must exceed the minimum, but it may
/// equal the maximum.
/// </summary>
public int MinLifetimeSpend;
public int MaxLifeTimeSpend;
/// <summary>
/// Compared with builderSim.GetLeaderboardTier(); the exact value and the range limits can be
/// combined, and each one must pass.
/// </summary>
public int RequiredMinLeague;
public int RequiredExactLeague;
public int RequiredMaxLeague;
/// <summary>
/// Compared with the count stored under this item's Name in SimStats.PurchaseQuantities.
/// </summary>
public int PurchaseLimit;
public int USDCost;
public bool RotatingShop;

/// <summary>
/// DetailedDescription and OddsDescription are compared by Name with "not_used" to decide whether
/// details or odds are offered.
/// </summary>
public ProtoId DetailedDescription;
public ProtoId OddsDescription;
public ProtoId CardOverlayDialogProtoId;

/// <summary>
/// Set only by Load, and exposed through the read-only product id properties below.
/// </summary>
private string mInAppPurchaseProcductID;
private string mInAppPurchaseProductIDAndroid;
private string mInAppPurchaseProductIDGoogle;
private string mInAppPurchaseProductIDAmazon;

/// <summary>
/// Returns every loaded shop item whose Category equals category.Id, in enumeration order and with
/// no player filtering; category must not be null, because its Id is read for each item.
/// </summary>
public static List<ProtoShopItem> GetShopItemsByCategory(ProtoShopCategory category)
{
    var items = new List<ProtoShopItem>();

    var shopItems = RTSData.LoadedData.GetProtoInstances<ProtoShopItem>();
    foreach (var protoShopItem in shopItems)
    {
        var shopItem = protoShopItem as ProtoShopItem;
        if (shopItem.Category.Equals(category.Id))
        {
            items.Add(shopItem);
        }
    }
    return items;
}
       
/// <summary>
/// A null category returns filtered items from all categories; the FTUE check and the rotating-shop
/// check are both on.
/// </summary>
public static List<ProtoShopItem> GetFilteredShopItemsByCategory(RTSBuilderSim builderSim, ProtoShopCategory category = null)
{
    return GetFilteredShopItems( builderSim, true, true, category );
}

/// <summary>
/// Passing false for either flag drops that check; the category test and PassesUserCriteria are
/// always applied, and the result is a new sorted list, which may be empty.
/// </summary>
public static List<ProtoShopItem> GetFilteredShopItems(RTSBuilderSim builderSim, bool respectFTUEFlag = true, bool respectRotatingShopSelections = true, ProtoShopCategory category = null)
{
    List<ProtoShopItem> items = new List<ProtoShopItem>();
    // Computed once per call. Example: while FTUE is incomplete this is true, so only items with
    // FTUEOnly set pass the check below; after FTUE only items with FTUEOnly false pass.
    bool isFTUEShopping = !builderSim.QuestManager.IsFTUEComplete;

    var shopItems = RTSData.LoadedData.GetProtoInstances<ProtoShopItem>();
    foreach (var protoShopItem in shopItems)
    {
        var shopItem = protoShopItem as ProtoShopItem;

        // A null category turns off the category test instead of matching nothing.
        if (category != null && !shopItem.Category.Equals(category.Id))
        {
            continue;
        }

        // Hide rotating shop items that aren't currently rotated in
        if (respectRotatingShopSelections && ! shopItem.CanPurchaseRotatingShopItem(builderSim))
        {
            continue;
        }

        // Always respect the FTUEOnly flag for shop items that use it.
        if (respectFTUEFlag && shopItem.FTUEOnly != isFTUEShopping)
        {
            continue;
        }

        // Runs last, so the temple, spend, league, purchase-count and level lookups happen only
        // for items that passed the earlier checks.
        if (!shopItem.PassesUserCriteria(builderSim))
        {
            continue;
        }

        items.Add(shopItem);
    }

    // Sorts by ascending Priority, with ties broken by Id. Example: priorities 5, 1, 5 put the
    // priority-1 item first, then the two priority-5 items in Id order.
    items.Sort(delegate(ProtoShopItem a, ProtoShopItem b) 
    {
        // Sort in order by priority.
        if (a.Priority != b.Priority)
        {
            return a.Priority.CompareTo(b.Priority);
        }
     
        // else sort by prot id (aka name)
        return a.Id.CompareTo(b.Id);        
    });

    return items;
}

/// <summary>
/// Returns false at the first rule that fails. Rules whose limit is zero or below are skipped; the
/// player level range is always checked.
/// </summary>
public bool PassesUserCriteria(RTSBuilderSim builderSim)
{
   if (MinTempleLevel > 0)
   {
        int templeLevel = builderSim.GetTempleLevel();       
        if (templeLevel < MinTempleLevel)
        {
           return false;       
        }
    }

    if (MaxTempleLevel > 0)
    {
        int templeLevel = builderSim.GetTempleLevel();
        if (templeLevel > MaxTempleLevel)
        {
            return false;
        }
    }

    // Only do this if it's enabled
    if (MinLifetimeSpend > 0)
    {
        // The spend must be strictly greater than the minimum. Example: with MinLifetimeSpend 100,
        // a spend of 100 hides the item and 101 shows it.
        if (builderSim.SimStats.IAPCurrencySpent <= MinLifetimeSpend)
        {
            return false;
        }
    }

    if (MaxLifeTimeSpend > 0)
    {
        // Equal spend passes. Example: with MaxLifeTimeSpend 50, a spend of 50 keeps the item and
        // 51 hides it.
        if (builderSim.SimStats.IAPCurrencySpent > MaxLifeTimeSpend)    
        {
            return false;       
        }
    }

    if (RequiredMinLeague > 0)
    {    
        int currentLeague = builderSim.GetLeaderboardTier();
        if (currentLeague < RequiredMinLeague)
        {
            return false;
        }
    }

    // When set, this requires exactly this tier, in addition to any minimum and maximum checks.
    if (RequiredExactLeague > 0)
    {
        int currentLeague = builderSim.GetLeaderboardTier();
        if (currentLeague != RequiredExactLeague)
        {
            return false;
        }
    }

    if (RequiredMaxLeague > 0)
    {
        int currentLeague = builderSim.GetLeaderboardTier();
        if (currentLeague > RequiredMaxLeague)
        {
            return false;
        }
    }

    if (PurchaseLimit > 0)
    {
        // An item the player has never bought has no entry and passes. Example: with PurchaseLimit
        // 3, three recorded purchases hide the item and two keep it.
        if( builderSim.SimStats.PurchaseQuantities.ContainsKey( this.Name ) )
        {
            if( builderSim.SimStats.PurchaseQuantities[this.Name] >= PurchaseLimit )
            {
                return false;
            }
        }
    }

    // Both ends are inclusive; GetPlayerLevel is called for each comparison.
    if (builderSim.GetPlayerLevel() < MinPlayerLevel || builderSim.GetPlayerLevel() > MaxPlayerLevel)
    {
        return false;
    }

    return true;
}

/// <summary>
/// Items that are not rotating always pass; rotating ones pass only if this exact instance is in
/// builderSim.RotatingShopChosenItems.
/// </summary>
public bool CanPurchaseRotatingShopItem(RTSBuilderSim builderSim)
{
    if (this.RotatingShop)
    {
        // The object casts force a reference comparison, so a separate instance holding the same
        // data does not match.
        var shopItem = builderSim.RotatingShopChosenItems.Find(element => (object)element == (object)this);
        if (shopItem == null)
        {
            return false;
        }
    }
    return true;   
}

public bool UsesShopItemDetailsDialog()
{
    // Some shop items, like card_upgrade_chest, don't need Details about the actual Card Upgrade Card(s) that 
    // could be awarded.   Other Card-based shop items, like "card" can be represented with added details.
    return DetailedDescription.Name != "not_used";
}

public bool HasOddsDescription()
{
    // Leave it up to the Proto Data whether or not to support "Odds" details for a shop item.
    return OddsDescription.Name != "not_used";
}

/// <summary>
/// True only for the IAP cost type when the primary product id is not empty; the other platform ids
/// are not checked here.
/// </summary>
public bool IsInAppPurchase
{
    get { return (CostType == ProtoShopItemCostType.IAP && !string.IsNullOrEmpty(InAppPurchaseProductID)); }
}

public bool IsInAppPurchaseAvailable
{
    get
    {
        bool ret = IsInAppPurchase;
        // The && means Anvil.CanStartInAppPurchase is called only for items that already qualify
        // as in-app purchases.
        ret = ret && EVVONEX.Anvil.Anvil.CanStartInAppPurchase(InAppPurchaseProductID);
        return ret;
    }
}

public string InAppPurchaseProductID
{
    get { return mInAppPurchaseProcductID; }
}

public string InAppPurchaseProductIDAndroid
{
    get { return mInAppPurchaseProductIDAndroid; }
}

public string InAppPurchaseProductIDGoogle
{
    get { return mInAppPurchaseProductIDGoogle; }
}

public string InAppPurchaseProductIDAmazon
{
    get { return mInAppPurchaseProductIDAmazon; }
}

/// <summary>
/// Compares an incoming id with all four stored product ids using exact, case-sensitive string
/// equality, and returns true on the first match.
/// </summary>
public bool MatchesAnyPlatformProductId(string fullProductId)
{
    // Checked first, so a null or empty id never matches an item whose platform ids are empty.
    if (string.IsNullOrEmpty( fullProductId))  // This is more of an assertion
    {
        return false;
    }

    if (fullProductId == InAppPurchaseProductID)
    {
        return true;
    }

    if (fullProductId == InAppPurchaseProductIDAndroid)
    {
        return true;
    }

    if (fullProductId == InAppPurchaseProductIDGoogle)
    {
        return true;
    }

    if (fullProductId == InAppPurchaseProductIDAmazon)
    {
        return true;
    }

    return false;
}


/// <summary>
/// The read order is the record layout: the base record comes first, and moving, adding or removing
/// a read shifts every field after it.
/// </summary>
public override void Load(System.IO.BinaryReader reader)
{
    base.Load(reader);
    FriendlyName.Load(reader);
    FriendlyDesc.Load(reader);
    Category = reader.Read<ProtoId>(); ;
    Priority = reader.Read7BitEncodedInt32();
    MinPlayerLevel = reader.ReadPositiveInt32();
    MaxPlayerLevel = reader.ReadPositiveInt32();
    IconName = reader.ReadString();
    // Type, Recipient and CostType are stored as 7-bit-encoded integers and cast straight to their
    // enums.
    Type = (ProtoShopItemType)reader.Read7BitEncodedInt32();
    Recipient = (ProtoShopRecipient)reader.Read7BitEncodedInt32();
    ProtoId = reader.Read<ProtoId>();
    Quantity = reader.Read7BitEncodedInt32();
    CostType = (ProtoShopItemCostType)reader.Read7BitEncodedInt32();
    CostResource = reader.ReadProtoRef<ProtoResource>();
    CostAmount = reader.Read<EVVONEX.Core.Math.FixedPointNumber>();
    Boolean1 = reader.ReadBoolean();
    Value1 = reader.Read7BitEncodedInt32();
    Value2 = reader.Read7BitEncodedInt32();
    // The four product ids are read one after another in this order; they are the only way the
    // private backing fields are set.
    mInAppPurchaseProcductID = reader.ReadString();
    mInAppPurchaseProductIDAndroid = reader.ReadString();
    mInAppPurchaseProductIDGoogle = reader.ReadString();
    mInAppPurchaseProductIDAmazon = reader.ReadString();
    FTUEOnly = reader.ReadBoolean();
    MinTempleLevel = reader.Read7BitEncodedInt32();
    MaxTempleLevel = reader.Read7BitEncodedInt32();
    MinLifetimeSpend = reader.Read7BitEncodedInt32();
    MaxLifeTimeSpend = reader.Read7BitEncodedInt32();
    RequiredMinLeague = reader.Read7BitEncodedInt32();
    RequiredExactLeague = reader.Read7BitEncodedInt32();
    RequiredMaxLeague = reader.Read7BitEncodedInt32();
    PurchaseLimit = reader.Read7BitEncodedInt32();
    USDCost = reader.Read7BitEncodedInt32();
    RotatingShop = reader.ReadBoolean();
    DetailedDescription = reader.Read<ProtoId>();
    OddsDescription = reader.Read<ProtoId>();
    CardOverlayDialogProtoId = reader.Read<ProtoId>();
}
}
}
