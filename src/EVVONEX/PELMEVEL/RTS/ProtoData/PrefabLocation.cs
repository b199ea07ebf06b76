/*
 * Names a prefab by an optional resources folder and a path inside it, streams both strings, and
 * joins them into one data path.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;

    public struct PrefabLocation : IStreamSerializable
    {
        public string ResourcesFolder;
        public string PrefabPath;
        /// <summary>
        /// The default struct has both strings null, which IsNull treats the same as empty.
        /// </summary>
        public static PrefabLocation Null
        {
            get
            {
                return new PrefabLocation();
            }
        }
        public bool IsNull
        {
            get
            {
                return (this.ResourcesFolder.IsNullOrEmpty() && this.PrefabPath.IsNullOrEmpty());
            }
        }
        public bool HasResourcesFolder
        {
            get
            {
                return !this.ResourcesFolder.IsNullOrEmpty();
            }
        }
        /// <summary>
        /// Save and Load must keep the same field order: folder first, then path.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.WriteStringOrEmpty(this.ResourcesFolder);
            writer.WriteStringOrEmpty(this.PrefabPath);
        }

        public void Load(BinaryReader reader)
        {
            this.ResourcesFolder = reader.ReadStringOrEmpty();
            this.PrefabPath = reader.ReadStringOrEmpty();
        }
        /// <summary>
        /// Example: folder "Units" and path "Knight" give "Units/Knight". With no folder, only the
        /// path is returned; when both are empty, the result is string.Empty.
        /// </summary>
        public string ProtoDataPath
        {
            get
            {
                if (this.IsNull)
                {
                    return string.Empty;
                }
                StringBuilder builder = new StringBuilder();
                if (this.HasResourcesFolder)
                {
                    builder.Append(this.ResourcesFolder);
                    builder.Append('/');
                }
                builder.Append(this.PrefabPath);
                return builder.ToString();
            }
        }
    }
}
