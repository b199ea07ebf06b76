/*
 * Sets the sim's FTUE stage to NewFTUEStage when executed. The stage is the command's only state;
 * Save writes it 7-bit encoded after the version, and Load reads it back.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class SetFTUEStageCommand : BuilderUserCommand
    {
        #region Data

        #endregion

        #region Error Strings

        public const string cThisIsCurrentStage = "This is already the FTUE Stage";

        #endregion

        #region Construction / Destruction

        public SetFTUEStageCommand() : base() { }

        public SetFTUEStageCommand(int newFTUEStage) : base()
        {
            NewFTUEStage = newFTUEStage;
        }

        #endregion

        /// <summary>
        /// Target stage; it is 0 when the parameterless constructor is used, until Load fills it.
        /// </summary>
        public int NewFTUEStage;

        #region Override methods

        /// <summary>
        /// Override for perform the command logic.
        /// </summary>
        /// <param name="builderSim">The builder sim to operate on.</param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.SetFTUEStage(NewFTUEStage);
        }

        #endregion

        #region Serialization

        const ushort cVersion = 1;

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write7BitEncodedInt32(NewFTUEStage);

        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            // The stage is read only when the stored version is at least 1, matching the order in
            // which Save writes it.
            if (version >= 1)
            {
                NewFTUEStage = reader.Read7BitEncodedInt32();
            }
        }

        #endregion
    }
}
