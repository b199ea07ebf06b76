using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Entry point to the proto data: the registered proto types, the loaded database, its
    /// globals and the localized strings.
    /// </summary>
    public static partial class RTSData
    {
        /// <summary>
        /// Resource values outside RTSResource; Full is what a boost's resource list holds for
        /// "every resource" (an entry that names no resource).
        /// </summary>
        public enum cRTSResource
        {
            Full = (int)RTSResource.cMaxResources,
        }

        /// <summary>
        /// The packed data file shipped with the game, relative to the game's base directory.
        /// </summary>
        public const string cDataFileName = "Data/protodata.bytes";

        static List<Type> sRegisteredProtoTypes;
        static List<ProtoDataReflectionInfo> sReflectionInfos;

        /// <summary>
        /// The database in use; null until Load succeeds.
        /// </summary>
        public static ProtoDatabase LoadedData { get; internal set; }

        /// <summary>
        /// Globals of the loaded database, null before it loads.
        /// </summary>
        public static ProtoGameGlobals ProtoGlobals
        {
            get { return LoadedData != null ? LoadedData.Globals : null; }
        }

        /// <summary>
        /// Every proto class with a category name, indexed by ProtoId.TypeIndex. Built once from
        /// this assembly, in the order of the types' full names so the indices are stable.
        /// </summary>
        public static List<Type> RegisteredProtoTypes
        {
            get
            {
                RegisterProtoTypes();
                return sRegisteredProtoTypes;
            }
        }

        /// <summary>
        /// Reflection data of each registered type, in the same order as RegisteredProtoTypes.
        /// </summary>
        public static List<ProtoDataReflectionInfo> ReflectionInfos
        {
            get
            {
                RegisterProtoTypes();
                return sReflectionInfos;
            }
        }

        static void RegisterProtoTypes()
        {
            if (sRegisteredProtoTypes != null)
            {
                return;
            }

            var candidates = new List<Type>();
            foreach (var type in typeof(ProtoBase).Assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(ProtoBase).IsAssignableFrom(type))
                {
                    candidates.Add(type);
                }
            }
            candidates.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));

            var types = new List<Type>();
            var infos = new List<ProtoDataReflectionInfo>();
            foreach (var type in candidates)
            {
                // Create gives null for ignored types and types with no category name.
                var info = ProtoDataReflectionInfo.Create(type, types.Count);
                if (info != null)
                {
                    types.Add(type);
                    infos.Add(info);
                }
            }

            sReflectionInfos = infos;
            sRegisteredProtoTypes = types;
        }

        /// <summary>
        /// Reads the shipped data file and makes it the loaded database.
        /// </summary>
        public static ProtoDatabase Load()
        {
            return Load(Path.Combine(AppContext.BaseDirectory, cDataFileName));
        }

        /// <summary>
        /// Reads a packed data file and makes it the loaded database. On failure the exception is
        /// thrown and the previous database stays.
        /// </summary>
        public static ProtoDatabase Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return Load(stream);
            }
        }

        public static ProtoDatabase Load(Stream stream)
        {
            var data = ProtoDatabase.Read(stream);
            LoadedData = data;
            // The tag classes cache indices into the previous data's numbering.
            ProtoUnitTag.InitializeForNewProtoData();
            ProtoAbilityEffectTag.InitializeForNewProtoData();
            return data;
        }

        /// <summary>
        /// The localized string for a key; the key itself, marked invalid, when nothing loaded
        /// translates it.
        /// </summary>
        public static LocalizedString LocString(string key)
        {
            if (LoadedData == null)
            {
                return LocalizedString.Invalid(key);
            }

            return LoadedData.GetLocString(key);
        }

        /// <summary>
        /// LocString(key) with its {n} placeholders filled from args; a text whose placeholders
        /// the args do not fit comes back unformatted, marked invalid.
        /// </summary>
        public static LocalizedString LocStringFormat(string key, params object[] args)
        {
            string format = LocString(key).ToString();
            try
            {
                return string.Format(LocalizedString.LocaleCultureInfo, format, args);
            }
            catch (FormatException)
            {
                return LocalizedString.Invalid(format);
            }
        }
    }
}
