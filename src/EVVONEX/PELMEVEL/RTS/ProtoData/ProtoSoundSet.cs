/*
 * Holds a unit's sound lists, keyed by event name in a dictionary loaded from a stream. After
 * loading, common entries are copied into named fields so they can be reached directly, and impact
 * sounds are exposed through GetImpactSound. The harvest, build, clear, upgrade and worship
 * properties instead index the dictionary on every access. Load rebuilds the dictionary and must
 * then refresh the cached fields.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName(ProtoDataCategories.SoundSets)]
    public sealed class ProtoSoundSet : ProtoBase
    {
        public enum ImpactTypes
        {
            Melee,
            Missile,
            Siege,
            Magic,
            None
        }

        /// <summary>
        /// These fields are filled only by UpdateSoundRefs. Any of them is null when its key is
        /// absent from Sounds.
        /// </summary>
        public List<string> AttackInstant;
        public List<string> Death;
        public List<string> Deploy;
        public List<string> Pain;
        public List<string> Select;

        public List<string> Birth;
        public List<string> Exist;
        public List<string> Panic;
        public List<string> Ambient;
        public List<string> Flare;

        public List<string> StatusFrozen;

        public Dictionary<string, List<string>> Sounds = new Dictionary<string, List<string>>();

        /// <summary>
        /// Direct indexing throws KeyNotFoundException when the key is missing, unlike the cached
        /// fields, which become null.
        /// </summary>
        public List<string> HarvestFood { get { return Sounds["HarvestFood"]; } }
        public List<string> HarvestWood { get { return Sounds["HarvestWood"]; } }
        public List<string> HarvestGold { get { return Sounds["HarvestGold"]; } }

        public List<string> Build { get { return Sounds["Build"]; } }
        public List<string> Clear { get { return Sounds["Clear"]; } }
        public List<string> Upgrade { get { return Sounds["Upgrade"]; } }

        public List<string> Worship { get { return Sounds["Worship"]; } }

        /// <summary>
        /// The defaults of zero and one are replaced by the values read in Load.
        /// </summary>
        public FixedPointNumber AmbientDelayMin = FixedPointNumber.Zero;
        public FixedPointNumber AmbientDelayMax = FixedPointNumber.One;

        public ImpactTypes ImpactType;


        /// <summary>
        /// Returns null for None or any unlisted value. For a listed type it can still return null
        /// when that key was missing. It uses the type passed in, not the ImpactType field.
        /// </summary>
        public List<string> GetImpactSound(ImpactTypes impactType)
        {
            switch (impactType)
            {
                case ImpactTypes.Melee:
                    return mImpactMelee;
                case ImpactTypes.Missile:
                    return mImpactMissile;
                case ImpactTypes.Siege:
                    return mImpactSiege;
                case ImpactTypes.Magic:
                    return mImpactMagic;
            }
            return null;
        }

        /// <summary>
        /// TryGetValue sets each out field to null on a miss, so refreshing also clears entries
        /// left from a previous load.
        /// </summary>
        private void UpdateSoundRefs()
        {
            Sounds.TryGetValue("Attack_instant", out AttackInstant);
            Sounds.TryGetValue("Death", out Death);
            Sounds.TryGetValue("Deploy", out Deploy);
            Sounds.TryGetValue("Pain", out Pain);
            Sounds.TryGetValue("Select", out Select);

            Sounds.TryGetValue("Birth", out Birth);
            Sounds.TryGetValue("Exist", out Exist);
            Sounds.TryGetValue("Panic", out Panic);
            Sounds.TryGetValue("Ambient", out Ambient);
            Sounds.TryGetValue("Flare", out Flare);

            Sounds.TryGetValue("impact_melee", out mImpactMelee);
            Sounds.TryGetValue("impact_missile", out mImpactMissile);
            Sounds.TryGetValue("impact_siege", out mImpactSiege);
            Sounds.TryGetValue("impact_magic", out mImpactMagic);

            Sounds.TryGetValue("status_frozen", out StatusFrozen);
        }

        private List<string> mImpactMelee;
        private List<string> mImpactMissile;
        private List<string> mImpactSiege;
        private List<string> mImpactMagic;

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            AmbientDelayMin = reader.Read(default(FixedPointNumber));
            AmbientDelayMax = reader.Read(default(FixedPointNumber));
            ImpactType = (ImpactTypes)reader.Read7BitEncodedInt32();
            // ReadDictionary assigns a new dictionary to Sounds, so the cached lists must be
            // refreshed on the next line.
            reader.ReadDictionary(out Sounds);
            UpdateSoundRefs();
        }
    }
}
