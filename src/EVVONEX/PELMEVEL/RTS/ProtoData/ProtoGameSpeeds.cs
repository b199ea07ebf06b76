using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The speeds a battle (or a replay) can be played at, in the order the speed button cycles
    /// through them; the first is the default.
    /// </summary>
    public sealed class ProtoGameSpeeds
    {
        public struct GameSpeed : IStreamSerializable
        {
            public float Multiplier;
            public LocalizedString DisplayName;

            public void Save(BinaryWriter writer)
            {
                writer.Write(Multiplier);
                writer.Write7BitEncodedInt32(DisplayName != null ? DisplayName.ID : 0);
            }

            public void Load(BinaryReader reader)
            {
                Multiplier = reader.ReadSingle();
                DisplayName = reader.Read<LocalizedString>();
            }
        }

        List<GameSpeed> mSpeeds = new List<GameSpeed>();

        public void Load(BinaryReader reader)
        {
            mSpeeds = reader.ReadList(mSpeeds);
        }

        int IndexOf(float multiplier)
        {
            for (int i = 0; i < mSpeeds.Count; ++i)
            {
                if (System.Math.Abs(mSpeeds[i].Multiplier - multiplier) < 0.001f)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The speed with this multiplier, else the default (first) speed; null when none loaded.
        /// </summary>
        public GameSpeed? FindSpeedOrDefault(float multiplier)
        {
            if (mSpeeds.Count == 0)
            {
                return null;
            }

            int index = IndexOf(multiplier);
            return mSpeeds[index < 0 ? 0 : index];
        }

        /// <summary>
        /// The speed after the one with this multiplier, wrapping to the first; the default
        /// (first) speed when the multiplier is not one of them.
        /// </summary>
        public GameSpeed? FindNextSpeedOrDefault(float multiplier)
        {
            if (mSpeeds.Count == 0)
            {
                return null;
            }

            int index = IndexOf(multiplier);
            return mSpeeds[index < 0 ? 0 : (index + 1) % mSpeeds.Count];
        }
    }
}
