/*
 * An abstract command records one debug flag bit index and its value, serialized with a version
 * header. A sibling command, always allowed, stands for resetting the flags. Both have empty
 * Execute bodies here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract class SimDebugFlagSetCommand : UserCommand
    {
        /// <summary>
        /// Holds -1 until Set is called. Save writes it as unsigned, so -1 is stored as
        /// uint.MaxValue (4294967295) and casts back to -1 on Load.
        /// </summary>
        private int mBitIndex = -1;
        private bool mValue;
        private const ushort cVersion = 0;

        protected SimDebugFlagSetCommand()
            : base()
        {
        }

        public void Set<TEnum>(TEnum bit, bool value) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            // ToInt32 yields the member's underlying number; for example, a member valued 3 sets
            // the bit index to 3.
            mBitIndex = bit.ToInt32(null);
            mValue = value;
        }

        protected override void Execute(RTSSimulation sim)
        {
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write7BitEncodedUInt32((uint)mBitIndex);
            writer.Write(mValue);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            // The returned version is not checked, since only the version-0 layout exists.
            reader.ReadVersion(cVersion);
            mBitIndex = (int)reader.Read7BitEncodedUInt32();
            mValue = reader.ReadBoolean();
        }
    }

    public sealed class SimDebugFlagsResetCommand : UserCommand
    {
        public SimDebugFlagsResetCommand()
            : base()
        {
        }

        public override bool RequirementsMet(RTSSimulation sim, List<string> errors = null)
        {
            return true;
        }

        protected override void Execute(RTSSimulation sim)
        {
        }
    }
}
