using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public static partial class UIHelpers
{
    /// <summary>
    /// The orders the card lists offer; each name is also the key of its localized label.
    /// </summary>
    public enum Sort
    {
        Default,
        Name,
        Level,
        Rarity,
    }

    /// <summary>
    /// Which card stacks the collection's top-level list shows; the first six fill its dropdown.
    /// </summary>
    public enum Filter
    {
        All,
        Battle,
        Defense,
        Infrastructure,
        Walls,
        Favorites,
    }

    /// <summary>
    /// Which owned building cards the placing overlay lists.
    /// </summary>
    public enum BuildingFilter
    {
        All,
        Available,
        Defense,
        Infrastructure,
        InUse,
        Favorites,
    }

    /// <summary>Orders of owned cards (the cards of one open category).</summary>
    public static readonly Dictionary<Sort, Comparison<RTSCardInstanceData>> SortFunctions = new Dictionary<Sort, Comparison<RTSCardInstanceData>>
    {
        { Sort.Default, (a, b) => CompareThen(CompareCardTypes(a.Proto, b.Proto), CompareInstanceNames(a, b)) },
        { Sort.Name, CompareInstanceNames },
        { Sort.Level, (a, b) => CompareThen(b.ProgressionStep.CompareTo(a.ProgressionStep), CompareInstanceNames(a, b)) },
        { Sort.Rarity, (a, b) => CompareThen(CompareRarities(a.Proto, b.Proto), CompareInstanceNames(a, b)) },
    };

    /// <summary>Orders of card protos (the collection's stacks, one per base card).</summary>
    public static readonly Dictionary<Sort, Comparison<ProtoCard>> SortFunctionsCategories = new Dictionary<Sort, Comparison<ProtoCard>>
    {
        { Sort.Default, (a, b) => CompareThen(CompareCardTypes(a, b), CompareProtoNames(a, b)) },
        { Sort.Name, CompareProtoNames },
        { Sort.Level, (a, b) => CompareThen(CompareOwnedLevels(b, a), CompareProtoNames(a, b)) },
        { Sort.Rarity, (a, b) => CompareThen(CompareRarities(a, b), CompareProtoNames(a, b)) },
    };

    /// <summary>Orders of owned building cards; Default is by name, then the lower star level first.</summary>
    public static readonly Dictionary<Sort, Comparison<RTSCardInstanceData>> SortFunctionsBuildings = new Dictionary<Sort, Comparison<RTSCardInstanceData>>
    {
        { Sort.Default, (a, b) => CompareThen(string.CompareOrdinal(a.CardId.Name, b.CardId.Name), a.Stars.CompareTo(b.Stars)) },
        { Sort.Name, CompareInstanceNames },
        { Sort.Level, (a, b) => CompareThen(b.Stars.CompareTo(a.Stars), CompareInstanceNames(a, b)) },
        { Sort.Rarity, (a, b) => CompareThen(CompareRarities(a.Proto, b.Proto), CompareInstanceNames(a, b)) },
    };

    /// <summary>
    /// The collection's stacks: every base card in the data (no gifts, no deleted or fake cards)
    /// that passes the filter. Favorites are stacks whose owned card is favorited.
    /// </summary>
    public static List<ProtoCard> GetFilteredCardProtos(Filter filter)
    {
        RTSCardManager cardManager = EVVONEX.Anvil.Anvil.BuilderSim.CardManager;
        List<ProtoCard> result = new List<ProtoCard>();
        foreach (ProtoBase proto in RTSData.LoadedData.GetProtoInstances<ProtoCard>())
        {
            ProtoCard card = proto as ProtoCard;
            if (card == null || card.Deleted || card.IsGift || card.IsFakeCard || card.BaseCardId.IsNotNull)
            {
                continue;
            }

            bool passes;
            switch (filter)
            {
                case Filter.Battle:
                    ProtoCard.statCategory type = card.GetCardType();
                    passes = type == ProtoCard.statCategory.attack || type == ProtoCard.statCategory.spell || type == ProtoCard.statCategory.consumable;
                    break;
                case Filter.Defense:
                    passes = card.GetCardType() == ProtoCard.statCategory.defense;
                    break;
                case Filter.Infrastructure:
                    passes = card.GetCardType() == ProtoCard.statCategory.econ;
                    break;
                case Filter.Walls:
                    passes = card.GetCardType() == ProtoCard.statCategory.wall;
                    break;
                case Filter.Favorites:
                    RTSCardInstanceData owned = cardManager.GetFirstInstanceofProtoID(card.Id);
                    passes = owned != null && owned.Favorited;
                    break;
                default:
                    passes = true;
                    break;
            }

            if (passes)
            {
                result.Add(card);
            }
        }
        return result;
    }

    /// <summary>
    /// The owned building cards the placing overlay lists under the filter. Available are those
    /// whose building limit at the current temple level is not reached; InUse those on a building.
    /// </summary>
    public static List<RTSCardInstanceData> GetFilteredBuildingCardInstances(BuildingFilter filter)
    {
        RTSBuilderSim sim = EVVONEX.Anvil.Anvil.BuilderSim;
        List<RTSCardInstanceData> result = new List<RTSCardInstanceData>();
        foreach (RTSCardInstanceData card in sim.CardManager.GetSortedPlaceableBuildings(false, null, true, true))
        {
            bool passes;
            switch (filter)
            {
                case BuildingFilter.Available:
                    ProtoBuildLimits limit = card.Proto.IndividualBuildLimit.Proto as ProtoBuildLimits;
                    passes = limit == null || sim.GetNumBuildingsOfProto(card.Proto) < limit.BuildingLimitForLevel(sim.GetTempleLevel());
                    break;
                case BuildingFilter.Defense:
                    passes = card.Proto.GetCardType() == ProtoCard.statCategory.defense;
                    break;
                case BuildingFilter.Infrastructure:
                    passes = card.Proto.GetCardType() == ProtoCard.statCategory.econ;
                    break;
                case BuildingFilter.InUse:
                    passes = card.AssociatedInstanceIds.Count > 0;
                    break;
                case BuildingFilter.Favorites:
                    passes = card.Favorited;
                    break;
                default:
                    passes = true;
                    break;
            }

            if (passes)
            {
                result.Add(card);
            }
        }
        return result;
    }

    private static int CompareThen(int first, int second)
    {
        return first != 0 ? first : second;
    }

    private static int CompareInstanceNames(RTSCardInstanceData a, RTSCardInstanceData b)
    {
        return CompareThen(CompareProtoNames(a.Proto, b.Proto), b.Stars.CompareTo(a.Stars));
    }

    private static int CompareProtoNames(ProtoCard a, ProtoCard b)
    {
        return string.CompareOrdinal(a.Name, b.Name);
    }

    /// <summary>Battle cards first, then defense, walls, economy, consumables, the rest.</summary>
    private static int CompareCardTypes(ProtoCard a, ProtoCard b)
    {
        return ((int)a.GetCardType()).CompareTo((int)b.GetCardType());
    }

    /// <summary>The rarer card (the higher rarity index) first.</summary>
    private static int CompareRarities(ProtoCard a, ProtoCard b)
    {
        return RarityIndex(b).CompareTo(RarityIndex(a));
    }

    private static int RarityIndex(ProtoCard card)
    {
        ProtoCardRarity rarity = card.Rarity.Proto as ProtoCardRarity;
        return rarity != null ? rarity.Index : -1;
    }

    /// <summary>By the progression step of the player's owned card of the stack; unowned is lowest.</summary>
    private static int CompareOwnedLevels(ProtoCard a, ProtoCard b)
    {
        return OwnedStep(a).CompareTo(OwnedStep(b));
    }

    private static int OwnedStep(ProtoCard card)
    {
        RTSCardInstanceData owned = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(card.Id);
        return owned != null ? owned.ProgressionStep : -1;
    }
}
