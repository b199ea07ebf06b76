/*
 * Adds or removes one building in the interior-wall list of one compass side, then rebuilds the
 * walls and refreshes active quests. BuilderRequirementsMet and BuilderExecute pick the same list
 * from mDir, so the case checked is the one applied: a building absent from the list is added and
 * one present is removed. Adding is refused once the interior walls in use reach the number
 * purchased, unless the debug flag is set; removing is not limited by that count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ToggleFortificationEventCommand : BuilderUserCommand
    {
        #region Data

        /// <summary>
        /// Instance id of the building to toggle and the side whose list holds it; the constructor
        /// or Load sets both.
        /// </summary>
        int mBuildingInstanceId = -1;
        CompassDirection mDir;



        #endregion

        #region Error Strings

        public static string cAllWallsUsed = "All purchased interior walls already used";
        public static string cNoWallSocketed = "No walls have been socketed";

        #endregion

        #region Construction / Destruction

        public ToggleFortificationEventCommand() : base() { }

        public ToggleFortificationEventCommand(int instanceId, CompassDirection dir) : base()
        {
            mBuildingInstanceId = instanceId;
            mDir = dir;
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Perform any additional conditions that must be met for this command to be queued.
        /// </summary>
        /// <param name="builderSim">Builder sim to use to evaluate this.</param>
        /// <param name="errors">Optional list of errors that will be appended to if things arent ok.</param>
        /// <returns>True if conditions are met, false if they are not.</returns>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {   
            // Without a socketed wall, nothing else is checked.
            if(builderSim.AssociatedWall.IsNull)
            {
                errors.ConditionallyAdd(cNoWallSocketed);
                return false;
            }

            bool debugAllowAll = builderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements);

            // Filled before the building is looked up, as BuilderExecute also does before editing
            // the lists.
            builderSim.FillBuilderWithExpansionsAndFoundations();

            RTSBuilderObject obj = builderSim.InstanceTable.GetBuildingByInstanceID(mBuildingInstanceId);

            if(obj == null)
            {
                errors.ConditionallyAdd("Building does not exist");
                return false;
            }


            List<int> selected = null;
            switch (mDir)
            {
                case CompassDirection.North:
                    selected = builderSim.InteriorWallsNorth;
                    break;
                case CompassDirection.East:
                    selected = builderSim.InteriorWallsEast;
                    break;
                case CompassDirection.South:
                    selected = builderSim.InteriorWallsSouth;
                    break;
                case CompassDirection.West:
                    selected = builderSim.InteriorWallsWest;
                    break;
            }

            // Whether this toggle adds is decided by current membership, which is the same branch
            // BuilderExecute takes.
            bool adding = !selected.Contains(mBuildingInstanceId);

            // With 2 walls purchased and 2 used, adding fails; removing a building, or adding with
            // the debug flag set, passes.
            if(adding && !debugAllowAll && builderSim.NumUsedInteriorWalls >= builderSim.NumInteriorWallsPurchased)
            {


                errors.ConditionallyAdd(cAllWallsUsed);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override for perform the command logic.
        /// </summary>
        /// <param name="builderSim">The builder sim to operate on.</param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {   
            builderSim.FillBuilderWithExpansionsAndFoundations();

            List<int> selected = null;
            switch(mDir)
            {
                case CompassDirection.North:
                    selected = builderSim.InteriorWallsNorth;
                    break;
                case CompassDirection.East:
                    selected = builderSim.InteriorWallsEast;
                    break;
                case CompassDirection.South:
                    selected = builderSim.InteriorWallsSouth;
                    break;
                case CompassDirection.West:
                    selected = builderSim.InteriorWallsWest;
                    break;
            }

            // Remove if present, add otherwise; the list is the sim's own, so the change stays in
            // the sim.
            if(selected.Contains(mBuildingInstanceId))
            {
                selected.Remove(mBuildingInstanceId);
            }
            else
            {
                selected.Add(mBuildingInstanceId);
            }

            // The walls are rebuilt from the changed lists, and quests are updated after that, so
            // they see the new layout.
            RTSWallBuilder.UpdateWalls(builderSim, false, false);

            builderSim.QuestManager.UpdateActiveQuests();
        }

        #endregion

        #region Serialization

        const ushort cVersion = 1;

        public override void Save(SerializationTypeRegistry registry,BinaryWriter writer)
        {
            base.Save(registry,writer);

            writer.Write(cVersion);
            // Direction is written as its integer value before the building id; Load reads them in
            // that order without testing the stored version.
            writer.Write7BitEncodedInt32((int)mDir);
            writer.Write7BitEncodedInt32(mBuildingInstanceId);
        }

        public override void Load(SerializationTypeRegistry registry,BinaryReader reader)
        {
            base.Load(registry,reader);

            reader.ReadVersion(cVersion);
            mDir = (CompassDirection)reader.Read7BitEncodedInt32();
            mBuildingInstanceId = reader.Read7BitEncodedInt32();
        }

        #endregion

    }
}
