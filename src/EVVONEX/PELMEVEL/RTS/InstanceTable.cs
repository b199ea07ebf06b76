using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Every live object of a simulation by instance id, and the counter that hands out new ids.
    /// Ids are never reused by the counter; the wall builder may renumber walls with Set.
    /// </summary>
    public sealed class InstanceTable : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        public Dictionary<int, RTSSimObject> mIDTable = new Dictionary<int, RTSSimObject>();

        private int mNextID = 1;

        /// <summary>
        /// Gives the object a fresh id and adds it.
        /// </summary>
        public int Add(RTSSimObject obj)
        {
            obj.InstanceID = mNextID++;
            mIDTable[obj.InstanceID] = obj;
            return obj.InstanceID;
        }

        /// <summary>
        /// Stores the object under the given id, replacing what was there; the counter moves past it.
        /// </summary>
        public void Set(int instanceID, RTSSimObject obj)
        {
            mIDTable[instanceID] = obj;
            if (instanceID >= mNextID)
            {
                mNextID = instanceID + 1;
            }
        }

        public bool Remove(int instanceID)
        {
            return mIDTable.Remove(instanceID);
        }

        public bool Contains(int instanceID)
        {
            return mIDTable.ContainsKey(instanceID);
        }

        public RTSSimObject GetSimObjectByInstanceID(int instanceID)
        {
            RTSSimObject obj;
            return mIDTable.TryGetValue(instanceID, out obj) ? obj : null;
        }

        public RTSBuilderObject GetBuildingByInstanceID(int instanceID)
        {
            return GetSimObjectByInstanceID(instanceID) as RTSBuilderObject;
        }

        public RTSBattleObject GetUnitByInstanceID(int instanceID)
        {
            return GetSimObjectByInstanceID(instanceID) as RTSBattleObject;
        }

        /// <summary>
        /// The unit, or null when it is missing or dead.
        /// </summary>
        public RTSBattleObject GetUnitIfAlive(int instanceID)
        {
            RTSBattleObject unit = GetUnitByInstanceID(instanceID);
            return unit != null && !unit.IsDead ? unit : null;
        }

        /// <summary>
        /// The object with the lowest id whose unit proto has the tag, or null.
        /// </summary>
        public RTSSimObject GetFirstBuildingByTag(int tag)
        {
            RTSSimObject found = null;
            foreach (KeyValuePair<int, RTSSimObject> pair in mIDTable)
            {
                RTSSimObject obj = pair.Value;
                if (obj != null && obj.ProtoBuilding != null && obj.ProtoUnit != null && obj.ProtoUnit.Tags[tag])
                {
                    if (found == null || obj.InstanceID < found.InstanceID)
                    {
                        found = obj;
                    }
                }
            }

            return found;
        }

        public IEnumerator<KeyValuePair<int, RTSSimObject>> GetEnumerator()
        {
            return mIDTable.GetEnumerator();
        }

        /// <summary>
        /// Objects are written in id order, each through the registry with its own type.
        /// </summary>
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(mNextID);

            List<int> ids = new List<int>(mIDTable.Keys);
            ids.Sort();
            writer.WriteCount(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                writer.Write(ids[i]);
                registry.Write(writer, mIDTable[ids[i]]);
            }
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            mIDTable.Clear();
            if (version >= 1)
            {
                mNextID = reader.ReadInt32();
                int count = reader.ReadCount();
                for (int i = 0; i < count; i++)
                {
                    int id = reader.ReadInt32();
                    mIDTable[id] = registry.Read<RTSSimObject>(reader);
                }
            }
        }
    }
}
