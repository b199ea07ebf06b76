using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Removes every interior wall on all four sides. Purchased walls stay bought and can be placed
    /// again.
    /// </summary>
    public sealed class ClearInternalWallsCommand : BuilderUserCommand
    {


        #region Data        

        #endregion

        #region Error Strings

        public static string cNoWallSocketed = "No walls have been socketed";

        #endregion

        #region Construction / Destruction

        public ClearInternalWallsCommand() : base() { }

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
            // Needs a socketed wall before clearing. Otherwise there is nothing to clear.
            if(builderSim.AssociatedWall.IsNull)
            {
                errors.ConditionallyAdd(cNoWallSocketed);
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
            // The foundations are filled before the lists are cleared and the walls rebuilt, the
            // same order ToggleFortificationEventCommand uses.
            builderSim.FillBuilderWithExpansionsAndFoundations();

            builderSim.InteriorWallsNorth.Clear();
            builderSim.InteriorWallsEast.Clear();
            builderSim.InteriorWallsSouth.Clear();
            builderSim.InteriorWallsWest.Clear();

            RTSWallBuilder.UpdateWalls(builderSim, false, false);
        }

        #endregion

        #region Serialization

        const ushort cVersion = 1;

        public override void Save(SerializationTypeRegistry registry,BinaryWriter writer)
        {
            base.Save(registry,writer);

            // There are no fields beyond the base, so only the version is stored.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry,BinaryReader reader)
        {
            base.Load(registry,reader);

            reader.ReadVersion(cVersion);
        }

        #endregion

    }
}
