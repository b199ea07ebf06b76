/*
 * Describes a team-wide bonus: its kind, work output or mana cost, the unit tags it targets, and
 * its fixed-point value.
 */
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public enum UnitTeamGlobalBonusType
    {
        WorkOutput,
        ManaCost,

        cMaxCount
    }

    public struct UnitTeamGlobalBonusData
    {
        public UnitTeamGlobalBonusType Type;
        public UnitTagsData TargetUnitTags;
        public FixedPointNumber Value;
    }
}
