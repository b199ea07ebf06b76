/*
 * Holds the inputs for applying one skill level within a battle simulation; the team, skill index
 * and card start at explicit "none" values until a caller fills them.
 */
using System.Runtime.CompilerServices;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ApplySkillParameters
    {
        public RTSBattleSim Sim;
        public Team Team = Team.None;
        public int SkillIndex = -1;
        public RuntimeCardReference Card = RuntimeCardReference.Null;
        public int SkillLevel;
        public ProtoSkill Skill;
    }
}
