using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What a damage matrix shows the player: the damage types a unit is immune to, and its
    /// resistance fraction to each other type.
    /// </summary>
    public sealed class DamageMatrixUserInterfaceData
    {
        public readonly List<ProtoDamageType> InputTypeImmunities = new List<ProtoDamageType>();
        public readonly Dictionary<ProtoDamageType, FixedPointNumber> InputTypeResistances = new Dictionary<ProtoDamageType, FixedPointNumber>();
    }
}
