/*
 * Defines an effect that modifies one ability parameter, with a relativity mode, an invert flag
 * and an optional unit filter. The base Amount is exposed as a float, int or boolean, and a
 * separate TimeSpan value is stored only for TimeSpan-typed parameters. Serialization is
 * conditional: the filter list and the TimeSpan appear in the stream only when they apply.
 * UnitPassesFilter lets the runtime AbilityParameterModEffect decide which units the change
 * reaches.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityParameterModEffect : ProtoAbilityEffect
    {
        /// <summary>
        /// The default is the enum's count sentinel rather than a real parameter, so Load is
        /// expected to overwrite it.
        /// </summary>
        public ProtoAbilityEffectParameter Parameter = ProtoAbilityEffectParameter.cMaxCount;
        public EffectRelativityType Relativity;
        public bool Invert;

        private TimeSpan mValueAsTimeSpan;

        public FixedPointNumber ValueAsFloat => Amount;
        public TimeSpan ValueAsTimeSpan => mValueAsTimeSpan;
        public int ValueAsInt
        {
            get
            {
                // When there is no Amount this returns int.MinValue, so callers can tell an unset
                // value apart from zero.
                if (!HasAmount)
                    return int.MinValue;
                return Amount.ToInt();
            }
        }
        public bool ValueAsBoolean
        {
            get
            {
                if (!HasAmount)
                    return false;
                return !Amount.IsZero;
            }
        }

        /// <summary>
        /// A null list means "no filter". HasFilterUnitList tests exactly that, and both Save and
        /// Load branch on it.
        /// </summary>
        public List<ProtoId> FilterUnitList;
        public bool FilterUnitListIsInclusion;
        public bool HasFilterUnitList => (FilterUnitList != null);
        public bool FilterUnitListIsExclusion => !FilterUnitListIsInclusion;

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write7BitEncodedUInt32((uint)Parameter);
            writer.Write7BitEncodedUInt32((uint)Relativity);
            writer.Write(Invert);

            // A presence flag is written first. The list and its inclusion flag follow only when
            // the flag is true.
            writer.Write(HasFilterUnitList);
            if (HasFilterUnitList)
            {
                writer.WriteList(FilterUnitList);
                writer.Write(FilterUnitListIsInclusion);
            }

            // The type is taken from Parameter, so the TimeSpan is written only for TimeSpan-typed
            // parameters. Other parameter types store their value in the base Amount.
            ProtoAbilityEffectParameterType parameterType = Parameter.GetParameterType();
            switch (parameterType)
            {
                case ProtoAbilityEffectParameterType.TimeSpan:
                    writer.Write(mValueAsTimeSpan);
                    break;

                default:
                    // Nothing
                    break;
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            // Parameter must be read before GetParameterType runs below, because it decides
            // whether a TimeSpan follows in the stream.
            Parameter = (ProtoAbilityEffectParameter)reader.Read7BitEncodedUInt32();
            Relativity = (EffectRelativityType)reader.Read7BitEncodedUInt32();
            Invert = reader.ReadBoolean();

            bool hasFilterUnitList = reader.ReadBoolean();
            if (hasFilterUnitList)
            {
                FilterUnitList = reader.ReadList<ProtoId>(FilterUnitList);
                FilterUnitListIsInclusion = reader.ReadBoolean();
            }

            ProtoAbilityEffectParameterType parameterType = Parameter.GetParameterType();
            switch (parameterType)
            {
                case ProtoAbilityEffectParameterType.TimeSpan:
                    mValueAsTimeSpan = reader.ReadTimeSpan();
                    break;

                default:
                    // Nothing
                    break;
            }
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new AbilityParameterModEffect(owner, this);
        }

        /// <summary>
        /// A null unit is rejected, and every unit passes when there is no list. For example, with
        /// the list [A] as an inclusion list, unit A passes and unit B fails. As an exclusion list,
        /// A fails and B passes.
        /// </summary>
        public bool UnitPassesFilter(ProtoUnit unit)
        {
            if (unit == null)
                return false;

            if (!(HasFilterUnitList))
                return true;

            // Membership is tested by ProtoId using ProtoId.Comparer.
            bool unitOnList = AotSafe.Contains(FilterUnitList, unit.Id, ProtoId.Comparer);
            if (FilterUnitListIsInclusion)
                return unitOnList;
            else
                return !unitOnList;
        }
    }
}
