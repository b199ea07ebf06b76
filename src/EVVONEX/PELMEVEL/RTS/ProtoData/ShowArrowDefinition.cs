/*
 * Describes a tutorial arrow (target, direction, delay, asset, and dialog and selection
 * conditions) and reads it from a binary stream; saving only asserts.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using System.IO;

    public sealed class ShowArrowDefinition : IStreamSerializable
    {
        public ArrowDirectionType ArrowDirection;
        public string Asset = string.Empty;
        public float Delay;
        public bool ResetQuestOnOther;
        public string SelectedObject = string.Empty;
        public string TargetName;
        public ItemType TargetType;
        public string WaitForDialog = string.Empty;
        /// <summary>
        /// The enum values are angles, so the cast yields 0, 90, 180 or 270 degrees directly.
        /// </summary>
        public int ArrowDirectionInDegrees
        {
            get
            {
                return (int) this.ArrowDirection;
            }
        }
        /// <summary>
        /// Field order here must match the stream layout exactly.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            this.TargetName = reader.ReadString();
            this.TargetType = (ItemType) reader.Read7BitEncodedInt32();
            this.ArrowDirection = (ArrowDirectionType) reader.Read7BitEncodedInt32();
            this.WaitForDialog = reader.ReadString();
            this.SelectedObject = reader.ReadString();
            this.Delay = reader.ReadSingle();
            this.ResetQuestOnOther = reader.ReadBoolean();
            this.Asset = reader.ReadString();
        }

        /// <summary>
        /// Writes nothing and only raises a debug assertion.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("ShowArrowDefinition can not be serialized on device");
        }
        #region  Enums

        /// <summary>
        /// Values are degrees, with Down at 0 and angles increasing through Right, Up and Left.
        /// </summary>
        public enum ArrowDirectionType
        {
            Down,
            Right = 90,
            Up = 180,
            Left = 270
        }

        public enum ItemType
        {
            UI,
            Unit
        }
        #endregion
    }
}
