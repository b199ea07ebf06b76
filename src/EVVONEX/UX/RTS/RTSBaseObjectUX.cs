using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The Unity side of one world object (building, unit or projectile): the protos it shows, the
    /// mode it lives in, the sim object it follows, and its visual with that visual's animator,
    /// hot spots, blob shadow, indicators and sounds.
    /// </summary>
    public class RTSBaseObjectUX : MonoBehaviour
    {
        /// <summary>
        /// Damage display stages of a building: 0..3 by hitpoints lost, then the elemental states.
        /// </summary>
        public enum DamageStageType
        {
            Normal,
            Minor,
            Moderate,
            Plus,
            OnFire,
            OnLightning,
            OnFrozen,
        }

        public static readonly int cAnimIdElementalBuffed = BFAnimatorUtils.StringToHash("ElementalBuffed");

        /// <summary>
        /// Name prefixes of the children of a visual that mark where it can be hit, and where
        /// damage effects (fire, sparks, ice) are attached.
        /// </summary>
        private const string cHotSpotPrefix = "hotspot";
        private const string cFxHotSpotPrefix = "fx_hotspot";

        /// <summary>
        /// Seconds over which continuous sounds (the panic loop) fade when an animation state ends them.
        /// </summary>
        private const float cContinuousAudioFadeTime = 0.5f;

        #region Properties

        /// <summary>
        /// The mode (town or battle) that created this object.
        /// </summary>
        public RTSBaseModeUX BaseModeUX { get; private set; }

        /// <summary>
        /// The visual instantiated for this object, or null until its asset has loaded.
        /// </summary>
        public RTSBaseObjectVisual Visual { get; private set; }

        /// <summary>
        /// The sim object this object shows, or null once cleaned up.
        /// </summary>
        public RTSSimObject SimObject { get; private set; }

        /// <summary>
        /// Instance id of the sim object; kept after clean-up so late callbacks can still name it.
        /// </summary>
        public int SimID
        {
            get { return mSimID; }
        }

        public ProtoPlaceable Proto
        {
            get { return mProto; }
        }

        public ProtoBuilding ProtoBuilding { get; private set; }

        public ProtoUnit ProtoUnit { get; private set; }

        public ProtoBuildingUx ProtoBuildingUx { get; private set; }

        public ProtoUnitUx ProtoUnitUx { get; private set; }

        /// <summary>
        /// The UX data the visual is made from: the building's for buildings, otherwise the unit's.
        /// </summary>
        public ProtoPlaceableUx ProtoUx
        {
            get { return mProtoUX; }
        }

        public ProtoSoundSet ProtoSoundSet
        {
            get { return mProtoUX != null ? mProtoUX.Sounds : null; }
        }

        public bool IsBuilding
        {
            get { return ProtoBuilding != null; }
        }

        /// <summary>
        /// Grid footprint of the proto, zero when there is none.
        /// </summary>
        public Vec2i16 Footprint
        {
            get { return mProto != null ? mProto.Footprint : Vec2i16.Zero; }
        }

        /// <summary>
        /// Health bar shown over this object in battle, or null.
        /// </summary>
        public HealthIndicator HealthIndicator { get; private set; }

        /// <summary>
        /// Star level badge shown over a building in battle, or null.
        /// </summary>
        public BuildingStarIndicator StarIndicator { get; private set; }

        /// <summary>
        /// The flat shadow put under the visual when its UX data asks for one.
        /// </summary>
        public GameObject BlobShadow
        {
            get { return mBlobShadow; }
        }

        /// <summary>
        /// Points on the visual where damage effects are attached.
        /// </summary>
        public List<GameObject> FxHotSpots
        {
            get { return mFxHotSpots; }
        }

        /// <summary>
        /// Parameters the animator gets when it enters its start state (read once by BFAnimStart).
        /// </summary>
        public BFAnimStart.ParamData AnimStartParams;

        /// <summary>
        /// Seconds left during which an animation turns the visual instead of the code; counts down
        /// in Update.
        /// </summary>
        public float RotationBlockTime;

        /// <summary>
        /// Length of the current animated turn, or 0 when rotation is only blocked.
        /// </summary>
        public float RotationTurnBeginTime;

        /// <summary>
        /// Yaw of the visual when the animated turn began.
        /// </summary>
        public float RotationTurnBeginHeading;

        #endregion

        #region Animator

        public bool AnimatorHasElementalBuffed { get; private set; }

        public bool AnimatorIsActiveAndEnabled
        {
            get { return mAnimator != null && mAnimator.isActiveAndEnabled; }
        }

        /// <summary>
        /// The visual's Animator itself; callers should prefer the SetAnim* helpers.
        /// </summary>
        public Animator Animator_OnlyUseIfYouKnowWhatYoureDoing
        {
            get { return mAnimator; }
        }

        /// <summary>
        /// Whether the visual plays legacy mesh clips (PlayAnim) rather than an Animator.
        /// </summary>
        public bool CanPlayAnims
        {
            get { return mMeshAnim != null && mMeshAnim.isActiveAndEnabled; }
        }

        /// <summary>
        /// The UX object whose visual holds this animator, or null.
        /// </summary>
        public static RTSBaseObjectUX GetFromAnimator(Animator animator)
        {
            if (animator == null)
            {
                return null;
            }

            RTSBaseObjectVisual visual = animator.GetComponentInParent<RTSBaseObjectVisual>();
            return visual != null ? visual.UXObject : null;
        }

        public bool HasAnimParameter(int id)
        {
            return AnimatorIsActiveAndEnabled && ELSANIA_Prefab.HasParameter(mAnimator, id);
        }

        /// <summary>
        /// Whether the animator has a parameter of that id and kind (trigger, bool, ...).
        /// </summary>
        public bool HasAnimParameter(int id, AnimatorControllerParameterType type)
        {
            if (!AnimatorIsActiveAndEnabled)
            {
                return false;
            }

            for (int i = 0; i < mAnimator.parameterCount; i++)
            {
                AnimatorControllerParameter parameter = mAnimator.GetParameter(i);
                if (parameter.nameHash == id && parameter.type == type)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetAnimBool(int id, bool value)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.SetBool(id, value);
            }
        }

        public void SetAnimFloat(int id, float value)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.SetFloat(id, value);
            }
        }

        public void SetAnimTrigger(int id)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.SetTrigger(id);
            }
        }

        public void SetAnimTrigger(string name)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.SetTrigger(name);
            }
        }

        /// <summary>
        /// Jumps the animator straight to a state.
        /// </summary>
        public void SetAnimState(int stateHash)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.Play(stateHash);
            }
        }

        public void SetAnimState(string stateName)
        {
            if (AnimatorIsActiveAndEnabled)
            {
                mAnimator.Play(stateName);
            }
        }

        /// <summary>
        /// Plays a legacy mesh clip. A clip already playing is left alone unless restart is asked;
        /// crossFade blends into it instead of cutting. A clip played with playToEnd (an attack) is
        /// not replaced by later calls without restart until it has finished.
        /// </summary>
        public void PlayAnim(string clipName, bool restart, bool crossFade, bool playToEnd)
        {
            if (!CanPlayAnims || mMeshAnim.GetClip(clipName) == null)
            {
                return;
            }

            if (!restart)
            {
                if (mMeshAnim.IsPlaying(clipName))
                {
                    return;
                }

                if (mPlayToEndClip != null && mMeshAnim.IsPlaying(mPlayToEndClip))
                {
                    return;
                }
            }

            if (crossFade)
            {
                mMeshAnim.CrossFade(clipName);
            }
            else
            {
                mMeshAnim.Play(clipName);
            }

            mPlayToEndClip = playToEnd ? clipName : null;
        }

        /// <summary>
        /// Finds the animator and mesh animation on a new visual and which parameters it knows.
        /// </summary>
        protected void InitializeAnimator(GameObject visualObject)
        {
            mAnimator = visualObject.GetComponentInChildren<Animator>();
            mMeshAnim = visualObject.GetComponentInChildren<Animation>();
            InitializeAnimatorParameterChecks();
        }

        protected virtual void InitializeAnimatorParameterChecks()
        {
            AnimatorHasElementalBuffed = HasAnimParameter(cAnimIdElementalBuffed);
        }

        #endregion

        #region Setup

        /// <summary>
        /// Takes the protos (building and unit are linked both ways, as on the sim object) and the
        /// mode. Subclasses load the visual and call callback when it is there.
        /// </summary>
        public virtual void Setup(ProtoId protoId, RTSBaseModeUX baseMode, Action callback)
        {
            mProto = protoId.Proto as ProtoPlaceable;
            ProtoBuilding = mProto as ProtoBuilding;
            ProtoUnit = mProto as ProtoUnit;

            if (ProtoBuilding != null)
            {
                ProtoUnit = ProtoBuilding.UnitProtoId.Proto as ProtoUnit;
            }
            else if (ProtoUnit != null)
            {
                ProtoBuilding = ProtoUnit.BuildingProtoId.Proto as ProtoBuilding;
            }

            ProtoBuildingUx = ProtoBuilding != null ? ProtoBuilding.UxId.Proto as ProtoBuildingUx : null;
            ProtoUnitUx = ProtoUnit != null ? ProtoUnit.UxId.Proto as ProtoUnitUx : null;
            mProtoUX = IsBuilding ? (ProtoPlaceableUx)ProtoBuildingUx : ProtoUnitUx;

            SetUX(baseMode);
        }

        public virtual void SetUX(RTSBaseModeUX baseMode)
        {
            BaseModeUX = baseMode;
        }

        /// <summary>
        /// Links the visual and this object both ways.
        /// </summary>
        public virtual void SetVisual(RTSBaseObjectVisual visual)
        {
            if (Visual != null && Visual.UXObject == this)
            {
                Visual.UXObject = null;
            }

            Visual = visual;

            if (visual != null)
            {
                visual.UXObject = this;
            }
        }

        /// <summary>
        /// Follows a sim object and stands the visual where it is.
        /// </summary>
        public virtual void SetSimObject(RTSSimObject simObject)
        {
            SimObject = simObject;
            mSimID = simObject != null ? simObject.InstanceID : RTSSimObject.cInvalidSimObjectID;

            if (simObject != null)
            {
                PlaceVisualAt(simObject.Position.ToVector2());
            }
        }

        /// <summary>
        /// Stands the visual on the terrain with its footprint's corner at gridCorner (its centre
        /// half a footprint further, as the sim's positions are corners).
        /// </summary>
        protected void PlaceVisualAt(Vector2 gridCorner)
        {
            if (Visual == null || BaseModeUX == null || BaseModeUX.TerrainVisual == null)
            {
                return;
            }

            Vector2 footprint = new Vector2(Footprint.x, Footprint.y);
            Visual.transform.localPosition = BaseModeUX.TerrainVisual.GridToLocalPosition(gridCorner + footprint * 0.5f);
        }

        /// <summary>
        /// Makes a freshly instantiated asset this object's visual, with its blob shadow.
        /// </summary>
        protected void InitializeVisual(GameObject visualObject)
        {
            RTSBaseObjectVisual visual = visualObject.GetComponent<RTSBaseObjectVisual>();
            if (visual == null)
            {
                visual = visualObject.AddComponent<RTSBaseObjectVisual>();
            }

            SetVisual(visual);
            CreateBlobShadow();
        }

        /// <summary>
        /// Hangs the visual under this object, keeping its local placement.
        /// </summary>
        protected void SetDefaultParent()
        {
            if (Visual != null)
            {
                Visual.transform.SetParent(transform, false);
            }
        }

        /// <summary>
        /// The world position of the visual, or of this object while it has none.
        /// </summary>
        public Vector3 GetVisualPosition()
        {
            return Visual != null ? Visual.transform.position : transform.position;
        }

        #endregion

        #region Hot spots

        /// <summary>
        /// Collects the visual's hot spots: children named hotspot* (hotspot_low*, hotspot_high* for
        /// a height) and fx_hotspot*. Called again when a wall's pieces were rebuilt.
        /// </summary>
        public void InitializeHotSpots(GameObject visualObject)
        {
            mHotSpots.Clear();
            mFxHotSpots.Clear();

            if (visualObject == null)
            {
                return;
            }

            foreach (Transform child in visualObject.GetComponentsInChildren<Transform>(true))
            {
                string childName = child.name.ToLowerInvariant();
                if (childName.StartsWith(cFxHotSpotPrefix))
                {
                    mFxHotSpots.Add(child.gameObject);
                }
                else if (childName.StartsWith(cHotSpotPrefix))
                {
                    mHotSpots.Add(child);
                }
            }
        }

        /// <summary>
        /// The hot spot of that height nearest to from, local to the visual; Vector3.zero when there is none.
        /// </summary>
        public Vector3 GetClosestLocalHotSpot(HotSpotHeight height, Transform from)
        {
            Transform best = null;
            float bestDistance = float.MaxValue;

            foreach (Transform spot in HotSpotsOfHeight(height))
            {
                float distance = (spot.position - from.position).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = spot;
                }
            }

            return ToVisualLocal(best);
        }

        /// <summary>
        /// Any hot spot of that height, local to the visual; Vector3.zero when there is none.
        /// </summary>
        public Vector3 GetLocalRandomHotSpot(HotSpotHeight height, Transform from)
        {
            List<Transform> spots = HotSpotsOfHeight(height);
            if (spots.Count == 0)
            {
                return Vector3.zero;
            }

            return ToVisualLocal(spots[UnityEngine.Random.Range(0, spots.Count)]);
        }

        private List<Transform> HotSpotsOfHeight(HotSpotHeight height)
        {
            List<Transform> spots = new List<Transform>();
            foreach (Transform spot in mHotSpots)
            {
                if (spot == null)
                {
                    continue;
                }

                string spotName = spot.name.ToLowerInvariant();
                if (height == HotSpotHeight.Any ||
                    (height == HotSpotHeight.Low && spotName.Contains("low")) ||
                    (height == HotSpotHeight.High && spotName.Contains("high")))
                {
                    spots.Add(spot);
                }
            }

            return spots;
        }

        private Vector3 ToVisualLocal(Transform spot)
        {
            if (spot == null || Visual == null)
            {
                return Vector3.zero;
            }

            return Visual.transform.InverseTransformPoint(spot.position);
        }

        #endregion

        #region Blob shadow

        /// <summary>
        /// Puts a flat shadow object under the visual when the UX data asks for one, sized to the
        /// footprint unless the data gives its own scale, and lifted by the data's surface offset.
        /// </summary>
        private void CreateBlobShadow()
        {
            DestroyBlobShadow();

            if (mProtoUX == null || !mProtoUX.UseBlobShadows || Visual == null)
            {
                return;
            }

            float scale = mProtoUX.BlobShadowScaleOverride >= FixedPointNumber.Zero
                ? mProtoUX.BlobShadowScaleOverride.ToFloat()
                : Mathf.Max(Footprint.x, Footprint.y);
            float offset = mProtoUX.UseBlobShadowSurfaceOffsetOverride ? mProtoUX.BlobShadowSurfaceOffsetOverride.ToFloat() : 0.0f;

            mBlobShadow = new GameObject("BlobShadow");
            mBlobShadow.transform.SetParent(Visual.transform, false);
            mBlobShadow.transform.localPosition = new Vector3(0.0f, offset, 0.0f);
            mBlobShadow.transform.localScale = new Vector3(scale, 1.0f, scale);
        }

        public void DestroyBlobShadow()
        {
            if (mBlobShadow != null)
            {
                Destroy(mBlobShadow);
            }

            mBlobShadow = null;
        }

        #endregion

        #region Indicators

        /// <summary>
        /// Puts a health bar for this object on the battle overlay.
        /// </summary>
        protected void AddHealthIndicator()
        {
            RTSBattleModeUX battleMode = BattleModeUX;
            BattleOverlay overlay = battleMode != null ? battleMode.OverlayDialog as BattleOverlay : null;
            if (overlay == null || overlay.CooldownIndicators == null)
            {
                return;
            }

            GameObject indicatorObject = InstantiateIndicator("HealthIndicator", overlay.CooldownIndicators.transform);
            if (indicatorObject == null)
            {
                return;
            }

            HealthIndicator = indicatorObject.GetComponent<HealthIndicator>();
            if (HealthIndicator != null)
            {
                HealthIndicator.SetObject(this, battleMode.TerrainVisual);
            }
        }

        /// <summary>
        /// Puts the building's star level badge on the battle overlay.
        /// </summary>
        protected void AddStarIndicator()
        {
            RTSBattleModeUX battleMode = BattleModeUX;
            BattleOverlay overlay = battleMode != null ? battleMode.OverlayDialog as BattleOverlay : null;
            if (overlay == null || overlay.StarIndicatorPanel == null || ProtoBuilding == null)
            {
                return;
            }

            GameObject indicatorObject = InstantiateIndicator("BuildingStarIndicator", overlay.StarIndicatorPanel);
            if (indicatorObject == null)
            {
                return;
            }

            StarIndicator = indicatorObject.GetComponent<BuildingStarIndicator>();
            if (StarIndicator != null)
            {
                ProtoCard card = ProtoBuilding.AssociatedProtoCard;
                StarIndicator.SetObject(this, ProtoBuilding.Stars, card != null ? card.MaxStars : ProtoBuilding.Stars, battleMode.TerrainVisual);
            }
        }

        /// <summary>
        /// An indicator prefab from Resources, under parent; logs and gives null when it is missing.
        /// </summary>
        private static GameObject InstantiateIndicator(string prefabName, Transform parent)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError(prefabName + " prefab could not be loaded");
                return null;
            }

            GameObject indicatorObject = Instantiate(prefab);
            indicatorObject.transform.SetParent(parent, false);
            return indicatorObject;
        }

        /// <summary>
        /// Hangs a loaded 3d spell icon on the visual's "socket".
        /// </summary>
        protected void SetupSpell3d(GameObject asset)
        {
            if (asset == null || Visual == null)
            {
                return;
            }

            Transform socket = Visual.transform.Find("socket");
            if (socket == null)
            {
                return;
            }

            GameObject icon = Instantiate(asset);
            icon.transform.SetParent(socket, false);
            icon.transform.localPosition = Vector3.zero;
            icon.transform.localRotation = Quaternion.identity;
        }

        #endregion

        #region Sounds

        /// <summary>
        /// Starts the sound set's panic loop on the visual (a building that begins to burn).
        /// </summary>
        protected void PlayPanicSound()
        {
            if (mPanicAudio != null || ProtoSoundSet == null || ProtoSoundSet.Panic == null || Visual == null)
            {
                return;
            }

            mPanicAudio = BFAudioManager.PlayCompositeSound(ProtoSoundSet.Panic, Visual.transform);
        }

        protected void StopPanicSound()
        {
            if (mPanicAudio != null)
            {
                BFAudioManager.StopSound(mPanicAudio);
                mPanicAudio = null;
            }
        }

        /// <summary>
        /// Fades out the looping sounds this object plays, for animation states that end them.
        /// </summary>
        public void FadeOutContinuousAudio()
        {
            if (mPanicAudio != null)
            {
                mPanicAudio.FadeOut(cContinuousAudioFadeTime);
                mPanicAudio = null;
            }
        }

        #endregion

        #region Per frame

        public virtual void Update()
        {
            if (RotationBlockTime > 0.0f)
            {
                RotationBlockTime -= Time.deltaTime;
                if (RotationBlockTime <= 0.0f)
                {
                    RotationBlockTime = 0.0f;
                    RotationTurnBeginTime = 0.0f;
                }
            }
        }

        /// <summary>
        /// Objects without damage stages (units, projectiles) have nothing to update; buildings
        /// override this.
        /// </summary>
        protected virtual void UpdateDamageStage()
        {
        }

        /// <summary>
        /// Turns the visual toward target at 360 degrees a second times turnSpeedScalar; returns the
        /// yaw still to turn.
        /// </summary>
        protected virtual float UpdateOrientation(float turnSpeedScalar, Vector3? target)
        {
            if (Visual == null || target == null || target.Value.sqrMagnitude < 0.00001f)
            {
                return 0.0f;
            }

            Quaternion lookRotation = Quaternion.LookRotation(target.Value);
            float angle = Mathf.DeltaAngle(Visual.transform.rotation.eulerAngles.y, lookRotation.eulerAngles.y);
            Visual.transform.rotation = Quaternion.RotateTowards(Visual.transform.rotation, lookRotation, Time.deltaTime * 360.0f * turnSpeedScalar);
            return angle;
        }

        #endregion

        #region Clean up

        /// <summary>
        /// Removes the visual, its shadow, indicators and sounds, and lets go of the sim object.
        /// </summary>
        public virtual void CleanUp()
        {
            StopPanicSound();
            DestroyBlobShadow();

            if (HealthIndicator != null)
            {
                Destroy(HealthIndicator.gameObject);
                HealthIndicator = null;
            }

            if (StarIndicator != null)
            {
                Destroy(StarIndicator.gameObject);
                StarIndicator = null;
            }

            if (Visual != null)
            {
                GameObject visualObject = Visual.gameObject;
                SetVisual(null);
                Destroy(visualObject);
            }

            mAnimator = null;
            mMeshAnim = null;
            mHotSpots.Clear();
            mFxHotSpots.Clear();
            SimObject = null;
        }

        #endregion

        /// <summary>
        /// The battle mode, when this object lives in one.
        /// </summary>
        protected RTSBattleModeUX BattleModeUX
        {
            get { return BaseModeUX as RTSBattleModeUX; }
        }

        #region Private members
        protected ProtoPlaceable mProto;
        protected ProtoPlaceableUx mProtoUX;
        protected Animator mAnimator;
        protected Animation mMeshAnim;

        private int mSimID = RTSSimObject.cInvalidSimObjectID;
        private string mPlayToEndClip;
        private GameObject mBlobShadow;
        private AudioObject mPanicAudio;
        private readonly List<Transform> mHotSpots = new List<Transform>();
        private readonly List<GameObject> mFxHotSpots = new List<GameObject>();
        #endregion
    }
}
