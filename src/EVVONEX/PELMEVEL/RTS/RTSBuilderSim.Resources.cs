using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region Resources

        public FixedPointNumber GetResourceAmount(RTSResource resource)
        {
            int index = (int)resource;
            return index >= 0 && index < cMaxBuilderResources ? Resources[index] : FixedPointNumber.Zero;
        }

        /// <summary>
        /// The most of the resource the town can hold: the sum of its buildings' storage for a
        /// resource some building kind can store, no limit (MaxValue) for the others.
        /// </summary>
        public FixedPointNumber GetResourceCap(RTSResource resource)
        {
            int index = (int)resource;
            return index >= 0 && index < cMaxBuilderResources ? ResourceCap[index] : FixedPointNumber.Zero;
        }

        /// <summary>
        /// Recomputes the caps from the buildings standing now.
        /// </summary>
        public void UpdateResourceCaps()
        {
            bool[] storable = new bool[cMaxBuilderResources];
            foreach (ProtoBase proto in RTSData.LoadedData.GetProtoInstances<ProtoBuilding>())
            {
                ProtoBuilding building = proto as ProtoBuilding;
                if (building == null || building.ResourceStorage == null)
                {
                    continue;
                }

                foreach (KeyValuePair<RTSResource, int> storage in building.ResourceStorage)
                {
                    if (storage.Value > 0 && (int)storage.Key < cMaxBuilderResources && !StoresOwnProduction(building, storage.Key))
                    {
                        storable[(int)storage.Key] = true;
                    }
                }
            }

            for (int i = 0; i < cMaxBuilderResources; i++)
            {
                ResourceCap[i] = storable[i] ? FixedPointNumber.Zero : FixedPointNumber.MaxValue;
            }

            for (int i = 0; i < Buildings.Count; i++)
            {
                ProtoBuilding building = Buildings[i].ProtoBuilding;
                if (building == null || building.ResourceStorage == null)
                {
                    continue;
                }

                foreach (KeyValuePair<RTSResource, int> storage in building.ResourceStorage)
                {
                    int index = (int)storage.Key;
                    if (index < cMaxBuilderResources && storable[index] && storage.Value > 0 && !StoresOwnProduction(building, storage.Key))
                    {
                        ResourceCap[index] += FixedPointNumber.Create(storage.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A producer's storage of its own resource is what it gathers before collection, not
        /// part of the town's storage.
        /// </summary>
        private static bool StoresOwnProduction(ProtoBuilding building, RTSResource resource)
        {
            return building.IsProducer && building.ProductionResource == resource;
        }

        /// <summary>
        /// Adds (or, with a negative amount, takes) a resource. A grant stops at the cap unless
        /// ignoreCap is set, but never lowers a stock already above it; a stock never goes below
        /// zero. sessionData tells the server's log why ("category" holds a transactionType).
        /// </summary>
        public void AddResource(RTSResource resource, FixedPointNumber amount, Dictionary<string, object> sessionData, bool ignoreCap)
        {
            int index = (int)resource;
            if (index < 0 || index >= cMaxBuilderResources)
            {
                BFDebug.Assert("AddResource: no such resource {0}", resource);
                return;
            }

            FixedPointNumber current = Resources[index];
            FixedPointNumber result = current + amount;
            if (amount > FixedPointNumber.Zero && !ignoreCap)
            {
                FixedPointNumber cap = ResourceCap[index];
                if (result > cap)
                {
                    result = FixedPointNumber.Max(current, cap);
                }
            }

            if (result < FixedPointNumber.Zero)
            {
                result = FixedPointNumber.Zero;
            }

            Resources[index] = result;
        }

        /// <summary>
        /// Sets a stock outright, caps ignored.
        /// </summary>
        public void DirectlySetResource(RTSResource resource, FixedPointNumber amount)
        {
            int index = (int)resource;
            if (index >= 0 && index < cMaxBuilderResources)
            {
                Resources[index] = amount < FixedPointNumber.Zero ? FixedPointNumber.Zero : amount;
            }
        }

        /// <summary>
        /// Fills gold and wood to a share of their caps drawn from the autotown level's range
        /// (percent of cap, both ends included).
        /// </summary>
        public void DebugInitializeResourcesToLevel(int level)
        {
            ProtoAutoTown autotown = ProtoAutoTown.GetLevel(level);
            if (autotown == null)
            {
                return;
            }

            RTSResource[] resources = { RTSResource.gold, RTSResource.wood };
            for (int i = 0; i < resources.Length; i++)
            {
                int percent = Rand.Range(autotown.MinAutotownResourcePercent, autotown.MaxAutotownResourcePercent + 1);
                DirectlySetResource(resources[i], GetResourceCap(resources[i]) * percent / 100);
            }
        }

        /// <summary>
        /// True when adding these amounts of gold and wood would pass either cap.
        /// </summary>
        public bool WillResourcePutMeOverCap(FixedPointNumber gold, FixedPointNumber wood)
        {
            return GetResourceAmount(RTSResource.gold) + gold > GetResourceCap(RTSResource.gold)
                || GetResourceAmount(RTSResource.wood) + wood > GetResourceCap(RTSResource.wood);
        }

        /// <summary>
        /// How much of the cost's resource is lacking to pay it; zero when it can be paid.
        /// </summary>
        public FixedPointNumber GetMissingResourceAmount(BuilderResourceCost cost)
        {
            FixedPointNumber missing = cost.Amount - GetResourceAmount(cost.Resource);
            return missing > FixedPointNumber.Zero ? missing : FixedPointNumber.Zero;
        }

        /// <summary>
        /// True while the socketed boost card raises the resource.
        /// </summary>
        public bool IsResourceBoosted(RTSResource resource)
        {
            return RTSBuilderBonusManager.GetResourceModifier(this, resource) > FixedPointNumber.Zero;
        }

        /// <summary>
        /// The gold and wood to clear the next expansion fit under the current caps.
        /// </summary>
        public bool IsExpansionCostWithinResourceCaps(RTSBuilderObject expansion)
        {
            ProtoExpansionPriceTier tier = GetNextExpansionPriceTier();
            if (expansion == null || tier == null)
            {
                return false;
            }

            return FixedPointNumber.Create(tier.GoldCost) <= GetResourceCap(RTSResource.gold)
                && FixedPointNumber.Create(tier.WoodCost) <= GetResourceCap(RTSResource.wood);
        }

        /// <summary>
        /// Each resource the temple card's next upgrade costs fits under its cap.
        /// </summary>
        public bool IsTempleUpgradeCostWithinResourceCaps(RTSCardInstanceData temple)
        {
            IProtoAssociatedWithCard proto = temple != null ? temple.GetAssociatedProto() as IProtoAssociatedWithCard : null;
            if (proto == null)
            {
                return false;
            }

            return IsCostWithinCap(proto.UpgradeResource1, proto.UpgradeResource1Cost)
                && IsCostWithinCap(proto.UpgradeResource2, proto.UpgradeResource2Cost);
        }

        private bool IsCostWithinCap(ProtoResource resource, FixedPointNumber cost)
        {
            return resource == null || cost <= GetResourceCap(resource.ResourceType);
        }

        #endregion
    }
}
