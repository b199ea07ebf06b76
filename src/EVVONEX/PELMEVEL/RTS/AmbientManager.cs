/*
 * Keeps the timed ambient objects of a builder sim and the fixed set of spawn slots they occupy,
 * and saves and loads both. An AmbientObjectInstance waits for its ExpireTime. Harvest and
 * AccelerateHarvest move that time, and when it passes, AmbientManager.Update either pays out
 * through CollectResource or raises an expiry event, then drops the object. Slots link to objects
 * only through InstanceId matching a key of AmbientObjects, with -1 for an empty slot. Each class
 * writes a version number first, and Load branches on it so that older saves still read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	/// <summary>
	/// One ambient object: the building proto it shows, when its timer runs out, and any rewards it
	/// has already rolled.
	/// </summary>
	public sealed class AmbientObjectInstance : IRegisteredSerializable {
		/// <summary>
		/// Version 3 added the harvested flag. Load reads it only from saves of version 3 or later.
		/// </summary>
		const UInt16 cVersion = 3;

		// instance data basically the SerializableIds
		public ProtoData.ProtoBuilding ProtoBuilding;
		public DateTime ExpireTime;

		/// <summary>
		/// Rewards fixed in advance. When this is non-null and the building yields resources,
		/// CollectResource grants exactly these instead of rolling new ones.
		/// </summary>
		List<RandomItemResult> ProducedRewards;

		bool mBeingHarvested = false;
		public bool BeingHarvested { get { return mBeingHarvested; } }

		public AmbientObjectInstance() {}

		/// <summary>
		/// The write order here must match the read order in Load.
		/// </summary>
		public void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			writer.Write(cVersion);

			// this is required because AmbientObjectInstance may be referenced by an StwNode in the sim context. 
			writer.Write<ProtoId>(this.ProtoBuilding == null ? ProtoId.Null : this.ProtoBuilding.Id);
			writer.Write(this.ExpireTime);
			registry.WriteList<ProtoData.RandomItemResult>(writer, this.ProducedRewards);
			writer.Write(this.mBeingHarvested);
		}

		/// <summary>
		/// For saves before version 3 the harvested flag is not read and keeps its default of
		/// false.
		/// </summary>
		public void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			UInt16 version = reader.ReadVersion(cVersion);
			// From version 2 on, only the ProtoId is stored and is resolved back to a proto here.
			// If the id's proto is not a ProtoBuilding, the `as` cast leaves ProtoBuilding null.
			if(version >= 2) {
				// this is required because AmbientObjectInstance may be referenced by an StwNode in the sim context. 
				ProtoId id = reader.Read<ProtoId>(default(ProtoId));
				this.ProtoBuilding = id.Proto as ProtoBuilding;
			} else {
				// Version 1 saves hold the building object itself, not an id.
				this.ProtoBuilding = reader.Read<ProtoData.ProtoBuilding>(null);
			}
			this.ExpireTime = reader.ReadDateTime();
			this.ProducedRewards = registry.ReadList<RandomItemResult>(reader, true, this.ProducedRewards);
			if(version >= 3) {
				this.mBeingHarvested = reader.ReadBoolean();
			}
		}
		
		/// <summary>
		/// Marks the object as harvested and sets it to finish 60 seconds from sim time, so that
		/// AmbientManager.Update collects it instead of expiring it.
		/// </summary>
		public void Harvest(RTSBuilderSim builderSim) {
			this.mBeingHarvested = true;

			this.ExpireTime = builderSim.Now + TimeSpan.FromSeconds(60);
		}

		/// <summary>
		/// Pays out this object. Called from AmbientManager.Update once a harvested object's
		/// ExpireTime has passed, while the object is still in AmbientObjects, so
		/// HandleFromAmbientObject can still find its key.
		/// </summary>
		public void CollectResource(RTSBuilderSim builderSim)
		{
			List<RandomItemResult> actualRewards = null;
			var actualResourceAmount = FixedPointNumber.Zero;

			// Even an empty, non-null list takes this path: it grants nothing, clears the list,
			// updates caps and returns without reaching the switch.
			if(this.ProtoBuilding.ResourceType == ProtoBuilding.ProductionType.resource && this.ProducedRewards != null) {
				for(int i = 0; i < this.ProducedRewards.Count; i++) {
					RandomItemResult reward = this.ProducedRewards[i];

					builderSim.GrantItem(reward, ref actualRewards);
					RTSBuilderEvents.SimEventItemGranted(builderSim, reward.ProtoId, reward, default(FVector2), builderSim.AmbientManager.HandleFromAmbientObject(this));

					if(reward.Type == ProtoData.ProtoRandomItem.ItemType.resource) {
						builderSim.QuestManager.OnEventFired(new EventDescription("resource", "harvest", reward.ProtoId.Proto.Name, reward.ItemQty.ToString()));
					} else if(!reward.ProtoId.IsNullOrEmpty() && reward.ProtoId.Proto != null) {
						builderSim.QuestManager.OnEventFired(new EventDescription("item", "collect", reward.ProtoId.Proto.Name, reward.ItemQty.ToString()));
						builderSim.QuestManager.OnEventFired(new EventDescription("item", "harvest", reward.ProtoId.Proto.Name, reward.ItemQty.ToString()));
					}
				}
				// Clearing the list stops a second call from granting the same rewards again.
				this.ProducedRewards.Clear();
				builderSim.UpdateResourceCaps();
				return;
			}

			switch(this.ProtoBuilding.ResourceType) {
				case ProtoBuilding.ProductionType.resource:
					// Only the resource names "gold" and "wood" map to a real resource. Any other
					// name leaves the cMaxResources value.
					RTSResource restype = RTSResource.cMaxResources;
					if(this.ProtoBuilding.ResourceId.Name == "gold") { restype = RTSResource.gold; }
					else if(this.ProtoBuilding.ResourceId.Name == "wood") { restype = RTSResource.wood; }
					actualResourceAmount = builderSim.GetResourceAmount(restype);
					if(actualResourceAmount >= FixedPointNumber.One) {
						var modifier = RTSBuilderBonusManager.GetResourceModifier(builderSim, restype);

						actualResourceAmount = FixedPointNumber.Floor(actualResourceAmount);

						FixedPointNumber bonusAmount = actualResourceAmount * modifier;

						FixedPointNumber totalResource = actualResourceAmount;

						// The base part is capped so that the held amount plus the base does not
						// pass the cap, with a floor of zero, and the bonus is added on top.
						// Example with held 40 and modifier 0.25: base 40, bonus 10. With cap 100,
						// 40+10+40=90 fits, so 50 is added. With cap 70, 90>70, so the base
						// becomes 70-40=30 and 40 is added.
						if((actualResourceAmount + bonusAmount + builderSim.GetResourceAmount(restype)) > builderSim.GetResourceCap(restype)) {
							totalResource = builderSim.GetResourceCap(restype) - builderSim.GetResourceAmount(restype);
							if(totalResource < FixedPointNumber.Zero) {
								totalResource = FixedPointNumber.Zero;
							}
						}

						builderSim.AddResource(restype, totalResource + bonusAmount, null, false);
						RTSBuilderEvents.SimEventResourcesCollected(builderSim, -1, this.ProtoBuilding.Id, totalResource.ToInt(), bonusAmount.ToInt(), builderSim.AmbientManager.HandleFromAmbientObject(this));
						builderSim.QuestManager.OnEventFired(new EventDescription("resource", "collect", this.ProtoBuilding.ResourceId.Name, (totalResource + bonusAmount).ToString()));
						builderSim.QuestManager.OnEventFired(new EventDescription("resource", "harvest", this.ProtoBuilding.ResourceId.Name, (totalResource + bonusAmount).ToString()));

					}
					break;
				case ProtoBuilding.ProductionType.card:
					builderSim.CardManager.AddCardInstance(this.ProtoBuilding.ResourceId, -1, 1, false);
					break;
				// If the resource id is not a random table, the rewards list stays empty and
				// nothing is granted.
				case ProtoBuilding.ProductionType.table:
					ProtoRandomTable randomTable = this.ProtoBuilding.ResourceId.Proto as ProtoData.ProtoRandomTable;
					List<RandomItemResult> rewards = new List<RandomItemResult>();
					if(randomTable != null) {
						rewards = builderSim.Roll(randomTable);
					}

					// Every rolled item raises an item-granted event and is granted. Resource
					// items also fire the quest events "collect" and "harvest".
					for(int i = 0; i < rewards.Count; i++) {
						if(rewards[i].Type == ProtoData.ProtoRandomItem.ItemType.resource) {
							RTSBuilderEvents.SimEventItemGranted(builderSim, this.ProtoBuilding.ResourceId, rewards[i], default(FVector2), builderSim.AmbientManager.HandleFromAmbientObject(this));
							builderSim.QuestManager.OnEventFired(new EventDescription("resource", "collect", rewards[i].ProtoId.Name, rewards[i].ItemQty.ToString()));
							builderSim.QuestManager.OnEventFired(new EventDescription("resource", "harvest", rewards[i].ProtoId.Name, rewards[i].ItemQty.ToString()));
						} else {
							RTSBuilderEvents.SimEventItemGranted(builderSim, this.ProtoBuilding.ResourceId, rewards[i], default(FVector2), builderSim.AmbientManager.HandleFromAmbientObject(this));
						}
						builderSim.GrantItem(rewards[i], ref actualRewards);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Setting the expiry to now makes the next AmbientManager.Update treat the object as due.
		/// </summary>
		public void AccelerateHarvest(RTSBuilderSim builderSim) {
			this.ExpireTime = builderSim.Now;
		}

		/// <summary>
		/// Goes negative once ExpireTime has passed.
		/// </summary>
		public FixedPointNumber GetRemainingHarvestTime(RTSBuilderSim builderSim) {
			return (this.ExpireTime - builderSim.Now).ToFixedPointNumber();
		}
	}

    /// <summary>
    /// One spawn position. It holds the key of the object in it and the time after which it may
    /// spawn again.
    /// </summary>
    public sealed class AmbientSlot : IRegisteredSerializable {
		const UInt16 cVersion = 2;

        public int InstanceId = -1;            //building SWF ID// -1 if empty
        public DateTime Cooldown;               //dateTime that the cooldown expires

        public AmbientSlot() {
        }

        /// <summary>
        /// Has a side effect: if the slot points at an object that is no longer in AmbientObjects,
        /// InstanceId is reset to -1 and the slot counts as empty again.
        /// </summary>
        public bool CanGenerate(RTSBuilderSim builderSim) {

            if (builderSim == null) {
				BFDebug.Assert("builderSim == null");
				return false;
			}

            //if we have a building index, then check if its still occupied, return false if still occupied, otherwise CLEAR THE BUILDING INDEX AND CONITNUE
            if (InstanceId != -1)
            {
                if (builderSim.AmbientManager.AmbientObjects.ContainsKey(InstanceId))
                {
                    return false;
                }
                else
                {
                    InstanceId = -1;
                }
            }

            //check the time and return whether or not the time is passed 
            if (builderSim.Now < Cooldown)
            {
                return false;
            }

            return false;
        }

        public bool Generate(RTSBuilderSim builderSim, AmbientManager manager) {

            if (builderSim == null) {
				BFDebug.Assert("builderSim == null");
				return false;
			}

            if (InstanceId != -1)
            {
                BFDebug.Assert("InstanceId != -1");
                return false;
            }

            if (builderSim.Now < Cooldown)
            {
                BFDebug.Assert("builderSim.Now < Cooldown");
                return false;
            }

            BFDebug.Assert("GetTownCenterRankForLevel returned null or HarvestableTableId is null");
            return false;
        }

        /// <summary>
        /// Version 2 format: InstanceId as a plain Int32, then Cooldown.
        /// </summary>
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			writer.Write(cVersion);
            writer.Write(this.InstanceId);
			writer.Write(this.Cooldown);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			UInt16 version = reader.ReadVersion(cVersion);
			if(version >= 1) {
                // Version 1 stored one extra 7-bit encoded int before InstanceId. It is read and
                // thrown away to keep the stream aligned. Version 0 leaves both fields at their
                // defaults.
                if(version == 1) {
                    reader.Read7BitEncodedInt32();   //not used cleared on purpose
                }
               
                this.InstanceId = reader.ReadInt32();
                this.Cooldown = reader.ReadDateTime();
			}
        }
    }

    /// <summary>
    /// Owns the slot list and the map from object key to ambient object.
    /// </summary>
    public class AmbientManager : IRegisteredSerializable {

		const UInt16 cVersion = 2;

		List<AmbientSlot> mAmbientSlots;

		/// <summary>
		/// Keys here are the values that slots keep in InstanceId and that HandleFromAmbientObject
		/// returns.
		/// </summary>
		public Dictionary<int, AmbientObjectInstance> AmbientObjects = new Dictionary<int, AmbientObjectInstance>();
		int mAmbientObjectCtr = 1;

		public AmbientManager() {
			mAmbientSlots = new List<AmbientSlot>();
			// The slot count is fixed when the manager is built, from MaxHarvestableSpawns.
			for(int i = 0; i < RTSData.ProtoGlobals.MaxHarvestableSpawns; ++i) {
				mAmbientSlots.Add(new AmbientSlot());
			}
		}

		/// <summary>
		/// Finds the key by comparing references in a linear scan. Returns -1 if the object is not
		/// registered, for example after Update has removed it.
		/// </summary>
		public int HandleFromAmbientObject(AmbientObjectInstance ao) {
			foreach(var kvp in this.AmbientObjects) {
				if(kvp.Value == ao) {
					return kvp.Key;
				}
			}
			return -1;
		}


		/// <summary>
		/// Makes an empty list on demand, so callers never get null.
		/// </summary>
		public List<AmbientSlot> AmbientSlots { get {
				if(mAmbientSlots == null) {
					mAmbientSlots = new List<AmbientSlot>(); 
				}

				return mAmbientSlots;
			} }



		/// <summary>
		/// Runs a harvested, expired object's payout, raises an expiry event for an unharvested
		/// one, and drops both.
		/// </summary>
		public void Update(RTSBuilderSim builderSim) {
			List<int> expiredKeys = null;
			// Keys are gathered first and removed afterwards, because removing from a Dictionary
			// while enumerating it throws InvalidOperationException.
			foreach(var kvp in this.AmbientObjects) {
				AmbientObjectInstance ao = kvp.Value;
				if(ao.ExpireTime <= builderSim.Now) {
					if(expiredKeys == null) { expiredKeys = new List<int>(); }
					expiredKeys.Add(kvp.Key);
					break;
				}
			}

			if(expiredKeys != null) {
				for(int i = 0; i < expiredKeys.Count; ++i) {
					int id = expiredKeys[i];

					AmbientObjectInstance ao = this.AmbientObjects[id];
					// CollectResource has to run before Remove, since it looks up this object's
					// key through HandleFromAmbientObject.
					if(ao.BeingHarvested) {
						ao.CollectResource(builderSim);
					} else {
						RTSBuilderEvents.SimEventAmbientExpired(builderSim, id);
					}

					this.AmbientObjects.Remove(id);
				}
				// Resource caps are recomputed once per batch, after all removals.
				builderSim.UpdateResourceCaps();
			}
		}
			

		public static AmbientManager Create(RTSBuilderSim builderSim)
		{
			AmbientManager retVal = new AmbientManager();
			// SetCooldown gives empty slots a cooldown 10 seconds from now. The loop below then
			// sets every slot's cooldown to Now, so all slots are ready at once.
			retVal.SetCooldown(builderSim, 10);
			//now spawn however many things we should need immediately...
            for(Int32 i = 0; i < retVal.mAmbientSlots.Count; ++i)
            {
                retVal.mAmbientSlots[i].Cooldown = builderSim.Now;
            }
			return retVal;
		}

		/// <summary>
		/// Earliest cooldown among empty slots only. Returns DateTime.MaxValue when every slot is
		/// occupied.
		/// </summary>
		public DateTime NextCooldown(RTSBuilderSim builderSim) {
			//find next cooldown
			DateTime retVal = DateTime.MaxValue;
			for(int i = 0; i < mAmbientSlots.Count; ++i) {
				//only count the cooldown if we are empty...
				if(mAmbientSlots[i].InstanceId == -1 && mAmbientSlots[i].Cooldown < retVal) {
					retVal = mAmbientSlots[i].Cooldown;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Occupied slots keep their cooldown. Only empty ones (InstanceId -1) are reset.
		/// </summary>
		public void SetCooldown(RTSBuilderSim builderSim, Int32 seconds) {
			for(Int32 i = 0; i < mAmbientSlots.Count; ++i) {
				if(mAmbientSlots[i].InstanceId == -1)
				{
					mAmbientSlots[i].Cooldown = builderSim.Now + TimeSpan.FromSeconds(seconds);
				}
			}
		}

		/// <summary>
		/// Returns the first slot whose InstanceId matches, or null. Passing -1 returns the first
		/// empty slot.
		/// </summary>
		public AmbientSlot GetSlotForId(Int32 instanceId) {
			for(Int32 i = 0; i < mAmbientSlots.Count; ++i) {
				if(mAmbientSlots[i].InstanceId == instanceId)
				{
					return mAmbientSlots[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Because CanGenerate clears stale links, calling this can also free slots whose objects
		/// have gone.
		/// </summary>
		public List<AmbientSlot> GetAvailableSpawns(RTSBuilderSim builderSim) {
			List<AmbientSlot> retVal = new List<AmbientSlot>();
			for(Int32 i = 0; i < mAmbientSlots.Count; ++i) {
				if(mAmbientSlots[i].CanGenerate(builderSim))
				{
					retVal.Add(mAmbientSlots[i]);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled out unless
		/// ENABLE_BF_LOG is defined.
		/// </summary>
		[Conditional("ENABLE_BF_LOG")]
		public void DebugPrintInfo(RTSBuilderSim builderSim) {
			StringBuilder builder = new StringBuilder();
            builder.AppendFormat("AmbientManagerInfo  now:{0}", DateTime.Now.ToString());
            {
                for (Int32 i = 0; i < mAmbientSlots.Count; ++i)
                {
                    builder.Append("\n");
                    builder.AppendFormat("[{0}] Id:{1} cooldown:{2} canGenerate:{3}", i, mAmbientSlots[i].InstanceId, mAmbientSlots[i].Cooldown, mAmbientSlots[i].CanGenerate(builderSim));
                }
            }
            {
                builder.Append("\n");
                builder.AppendFormat("AmbientObjects.count:{0}", AmbientObjects.Count);
                foreach (var kv in AmbientObjects)
                {
                    int instanceid = kv.Key;
                    AmbientObjectInstance ao = kv.Value;
                    builder.AppendFormat("\n{0}:{1}", instanceid, ao);
                }
            }
            
        }

		[Obsolete("currently unused")]
		public void PurgeExpiredSpawns(RTSBuilderSim builderSim) {
			if(mAmbientSlots == null) {
				return;
			}

			// Frees any slot whose InstanceId no longer names a building in the sim's instance
			// table.
			for(Int32 i = 0; i < mAmbientSlots.Count; ++i){
				if(mAmbientSlots[i].InstanceId != -1 && builderSim.InstanceTable.GetBuildingByInstanceID(mAmbientSlots[i].InstanceId) == null){
					mAmbientSlots[i].InstanceId = -1;
				}
			}
		}


        #region --- serialization ---

        /// <summary>
        /// Write order is slots, objects, counter. Load reads them in that same order.
        /// </summary>
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			writer.Write(cVersion);

			registry.WriteList<AmbientSlot>(writer, this.mAmbientSlots);
			registry.WriteDictionary<int, AmbientObjectInstance>(writer, this.AmbientObjects);
			writer.Write7BitEncodedInt32(this.mAmbientObjectCtr);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			UInt16 version = reader.ReadVersion(cVersion);
			// Version 1 saves hold only the slots. The object map then stays empty and the counter
			// stays at 1.
			if(version >= 1) {
				this.mAmbientSlots = registry.ReadList<AmbientSlot>(reader);
			}
			if(version >= 2) {
				this.AmbientObjects = registry.ReadDictionary<int, AmbientObjectInstance>(reader);
				this.mAmbientObjectCtr = reader.Read7BitEncodedInt32();
			}
        }

		public void PostDeserialize(RTSBuilderSim builderSim) {
		}

        #endregion
    }
}
