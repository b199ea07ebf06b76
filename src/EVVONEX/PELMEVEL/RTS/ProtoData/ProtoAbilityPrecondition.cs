/*
 * Abstract base for ability preconditions, which decide whether a battle object meets a condition
 * in the current simulation. A factory maps each PreconditionType to its concrete subclass and
 * stamps the type on the new instance. Save writes that type as a 7-bit tag, and
 * Create(BinaryReader) consumes the tag to build the right subclass. For that reason the base Load
 * reads nothing, and subclasses add their own fields after the tag.
 */
using EVVONEX.Core.Math;
using System;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public abstract class ProtoAbilityPrecondition : IStreamSerializable
    {
        public enum PreconditionType
        {
            UnitCount = 0,
            Health,
            UnitFilter,
            IsDistracting,

            /// <summary>
            /// cMaxCount only counts the real values and has no case in Create.
            /// </summary>
            cMaxCount
        }
        /// <summary>
        /// Set only by Create, so an instance built any other way saves the default UnitCount tag.
        /// </summary>
        private PreconditionType Type;

        public abstract bool PreconditionMet(RTSBattleObject unit, RTSBattleSim sim);

        public static ProtoAbilityPrecondition Create(PreconditionType type)
        {
            ProtoAbilityPrecondition precon = null;
            switch(type)
            {
                case PreconditionType.UnitCount:
                    precon = new ProtoAbilityPreconditionUnitCount();
                    break;

                case PreconditionType.Health:
                    precon = new ProtoAbilityPreconditionHealth();
                    break;

                case PreconditionType.UnitFilter:
                    precon = new ProtoAbilityPreconditionUnitFilter();
                    break;

                case PreconditionType.IsDistracting:
                    precon = new ProtoAbilityPreconditionIsDistracting();
                    break;

                // An unknown type, including cMaxCount, asserts and returns null. Callers must
                // handle a null result.
                default:
                    BFDebug.Assert("Need to add case for PreconditionType {0} in Create", type);
                    break;
            }
            if (precon != null)
                precon.Type = type;

            return precon;
        }

        /// <summary>
        /// Reads only the type tag. The caller still has to call Load on the result to read the
        /// subclass fields.
        /// </summary>
        public static ProtoAbilityPrecondition Create(BinaryReader reader)
        {
            PreconditionType type = (PreconditionType)reader.Read7BitEncodedUInt32();
            return Create(type);
        }

        public virtual void Save(BinaryWriter writer)
        {
            writer.Write7BitEncodedUInt32((uint)Type);
        }

        public virtual void Load(BinaryReader reader)
        {

        }
    }
}
