/*
 * Draws a health bar for one battle object on a UI canvas, with optional armor and cooldown bars,
 * and keeps it placed over the object. SetObject binds the object and terrain. Each LateUpdate
 * reads hitpoints and armor from the simulation object, decides whether the bar is shown, animates
 * the bars and moves the bar over the object's visual using the terrain's active camera. The first
 * visible positioning calls SetupBar once, which colors the bar by team, sizes it and lays out
 * tick marks, so ToggleCooldown and ToggleArmor shape that layout only if called earlier. Each
 * change shows the bar through the fader, and a delayed call hides it again unless a cooldown is
 * present.
 */
using System;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;

public class HealthIndicator : MonoBehaviour
    {
        /// <summary>
        /// Cached "ShowHealth" preference shared by every indicator; null until first read, so
        /// PlayerPrefs is read at most once unless the setter fills it first.
        /// </summary>
        private static bool? gAlwaysShowHealth;

        /// <summary>
        /// LeanTween id of the health under-slider tween; -1 means none has been started.
        /// </summary>
        private int _tweenId = -1;

        /// <summary>
        /// LeanTween id of the armor under-slider tween; -1 means none has been started.
        /// </summary>
        private int _armorTweenId = -1;

        /// <summary>
        /// LeanTween id of the delayed hide scheduled by FadeOut; -1 means none has been scheduled.
        /// </summary>
        private int _fadeId = -1;

        public static bool AlwaysShowHealth
        {
            get
            {
                // A nonzero stored int means true; a missing key reads as 0, so the default is
                // false.
                if (!HealthIndicator.gAlwaysShowHealth.HasValue)
                {
                    HealthIndicator.gAlwaysShowHealth = new bool?(PlayerPrefs.GetInt("ShowHealth", 0) != 0);
                }
                return HealthIndicator.gAlwaysShowHealth.Value;
            }
            set
            {
                bool? flag = HealthIndicator.gAlwaysShowHealth;
                // Writes PlayerPrefs only when the value differs from the cache or nothing is
                // cached yet, so repeating the same value costs no write.
                if (!(flag.GetValueOrDefault() == value & flag.HasValue))
                {
                    PlayerPrefs.SetInt("ShowHealth", (value ? 1 : 0));
                    HealthIndicator.gAlwaysShowHealth = new bool?(value);
                }
            }
        }

        private LTDescr _tween
        {
            get
            {
                // Looks the tween up by id on each access and returns null when no tween was ever
                // started.
                return this._tweenId != -1 ? LeanTween.description(this._tweenId) : null;
            }
        }

        private LTDescr _fadeTween
        {
            get
            {
                return this._fadeId != -1 ? LeanTween.description(this._fadeId) : null;
            }
        }

        private bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                // Assigning the current state does nothing; Start relies on this by forcing
                // _visible to true before assigning false, so the hide really runs.
                if (value == this._visible)
                {
                    return;
                }
                if (this._canvasGroup != null)
                {
                    this._canvasGroup.alpha = ((!value) ? 0f : 1f);
                    // Logs visibility changes only for indicators whose name contains this text.
                    if (base.name.Contains("GarrisonHarpy"))
                    {
                        Debug.Log("Set visible: " + value, base.gameObject);
                    }
                }
                this.HealthBarSlider.gameObject.SetGameObjectActive(value);
                this.HealthBarImage.gameObject.SetGameObjectActive(value);
                this.HealthBarBoarder.gameObject.SetGameObjectActive(value);
                // Hiding cancels any pending delayed hide, so that call does not fire on a bar
                // that is already hidden.
                if (!value && this._fadeTween != null)
                {
                    this._fadeTween.cancel();
                    if (base.name.Contains("GarrisonHarpy"))
                    {
                        Debug.Log("Cancel fadetween", base.gameObject);
                    }
                }
                this._visible = value;
            }
        }

        private void UpdatePosition()
        {
            // _visible starts false, so the calls from SetObject and Start do nothing until
            // LateUpdate first makes the bar visible.
            if (this.Visible)
            {
                if (!(this._terrain == null) && !(this._terrain.ActiveCamera == null) && this._object != null && !(this._object.Visual == null))
                {
                    if (!(this._object.Visual.transform == null) && !(base.transform.parent == null))
                    {
                        // When a Health_Offset transform was found, placement uses it and is
                        // skipped if it has since become null; otherwise the object's visual
                        // position is used.
                        if (!this._usingHealthOffset || this.HealthOffset != null)
                        {
                            // _parentRect stays set after SetupBar, so the one-time layout runs on
                            // the first visible pass only.
                            if (this._parentRect == null)
                            {
                                this.SetupBar();
                            }
                            Vector3 anchoredPosition = Vector3.zero;
                            // Viewport coordinates run from 0 to 1 across the camera; they are
                            // scaled to the parent's size and shifted by its pivot. For a
                            // 1920×1080 parent with pivot 0.5, viewport (0.25, 0.5) gives
                            // (480−960, 540−540) = (−480, 0).
                            Vector3 vector = this._terrain.ActiveCamera.WorldToViewportPoint((!this._usingHealthOffset) ? this._object.GetVisualPosition() : this.HealthOffset.position);
                            vector.x *= this._parentRect.sizeDelta.x;
                            vector.y *= this._parentRect.sizeDelta.y;
                            vector.x -= this._parentRect.sizeDelta.x * this._parentRect.pivot.x;
                            vector.y -= this._parentRect.sizeDelta.y * this._parentRect.pivot.y;
                            anchoredPosition = vector;
                            // The scale comes from the offset transform when one is used;
                            // otherwise objects with a ProtoBuilding get full size and all others
                            // 0.7.
                            this._rectTransform.localScale = ((!this._usingHealthOffset) ? ((this._object.ProtoBuilding == null) ? new Vector3(0.7f, 0.7f, 0.7f) : Vector3.one) : this.HealthOffset.localScale);
                            this._rectTransform.anchoredPosition = anchoredPosition;
                            // anchoredPosition sets only x and y, so local z is forced to 0 here
                            // to keep the bar in the canvas plane.
                            this._rectTransform.localPosition = new Vector3(this._rectTransform.localPosition.x, this._rectTransform.localPosition.y, 0f);
                        }
                    }
                }
            }
        }

        private void SetupBar()
        {
            // The grandparent's RectTransform is the space the viewport position is scaled into.
            this._parentRect = base.transform.parent.parent.GetComponent<RectTransform>();
            // Attackers get a blue bar over a red under-bar; every other team gets a red bar over
            // a yellow one.
            if (this._object.SimObject.Team == Team.Attacker)
            {
                this.HealthBarImage.color = UIManager.Instance.Blue;
                this.HealthUnderSliderImage.color = UIManager.Instance.RedButton;
            }
            else
            {
                this.HealthBarImage.color = UIManager.Instance.RedButton;
                this.HealthUnderSliderImage.color = UIManager.Instance.Yellow;
            }
            if (this._hasCooldown)
            {
                // Buff effects are turned on here only if the flag is already set; LateUpdate
                // keeps them in step afterwards.
                if (this._object.IsBuilding && this._object.AnimatorHasElementalBuffed)
                {
                    RTSBattleObjectUX rtsbattleObjectUX = this._object as RTSBattleObjectUX;
                    if (rtsbattleObjectUX.ElementalBuffFlagSet)
                    {
                        this.CooldownBuffedFX.gameObject.SetActive(true);
                        this.CooldownBuffedBorderFX.gameObject.SetActive(true);
                    }
                }
                this.CooldownSlider.gameObject.SetActive(true);
                this.HealthBarMask.enabled = true;
            }
            if (this._hasArmor)
            {
                this.ArmorBarSlider.gameObject.SetActive(true);
                if (this._hasCooldown)
                {
                    this.ArmorBarMask.enabled = true;
                }
            }
            // Buildings are 38 wide and others 25; the bar is 8 tall with a cooldown strip and 5.4
            // without.
            this._rectTransform.sizeDelta = new Vector2((this._object.ProtoBuilding != null) ? 38f : 25f, this._hasCooldown ? 8f : 5.4f);
            int maxHP = (int)(this._object.SimObject as RTSBattleObject).MaxHP;
            int armor = (int)(this._object.SimObject as RTSBattleObject).Armor;
            // Tick counts are truncated linear maps: max HP 3000 gives 3000·20/10000 = 6 ticks and
            // max HP 20000 gives (20000−5000)·20/75000 = 4; armor 30 gives 3, and armor 500 gives
            // 450·10/4950 ≈ 0.9, so 0.
            int hpTickCount = (maxHP > 5000) ? this.ConvertRange(5000, 80000, 0, 20, maxHP) : this.ConvertRange(0, 10000, 0, 20, maxHP);
            int armorTickCount = (armor > 50) ? this.ConvertRange(50, 5000, 0, 10, armor) : this.ConvertRange(0, 100, 0, 10, armor);
            Transform parent = this.TickMark.transform.parent;
            Transform armorTickParent = this.ArmorTickMark.transform.parent;
            UIHelpers.SetupContainer(this.TickMark, parent.gameObject, hpTickCount);
            // Above 10000 max HP, each tick mark is reshaped to 8×40 inside a 14-wide layout slot.
            if (maxHP > 10000)
            {
                for (int i = 0; i < parent.childCount; i++)
                {
                    Transform child = parent.GetChild(i);
                    LayoutElement component = child.GetComponent<LayoutElement>();
                    RectTransform component2 = child.GetComponent<RectTransform>();
                    if (component != null)
                    {
                        component.preferredWidth = 14f;
                        component.preferredHeight = 40f;
                    }
                    if (component2 != null)
                    {
                        component2.sizeDelta = new Vector2(8f, 40f);
                    }
                }
            }
            UIHelpers.SetupContainer(this.ArmorTickMark, armorTickParent.gameObject, armorTickCount);
            // Armor ticks get the same reshaping once armor passes 100.
            if (armor > 100)
            {
                for (int j = 0; j < armorTickParent.childCount; j++)
                {
                    Transform child2 = armorTickParent.GetChild(j);
                    LayoutElement component3 = child2.GetComponent<LayoutElement>();
                    RectTransform component4 = child2.GetComponent<RectTransform>();
                    if (component3 != null)
                    {
                        component3.preferredWidth = 14f;
                        component3.preferredHeight = 40f;
                    }
                    if (component4 != null)
                    {
                        component4.sizeDelta = new Vector2(8f, 40f);
                    }
                }
            }
            // Forces the layout now so the tick positions are computed, then disables the layout
            // group so it no longer moves the ticks.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.TickLayoutGroup.transform as RectTransform);
            this.TickLayoutGroup.enabled = false;
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.ArmorTickLayoutGroup.transform as RectTransform);
            this.ArmorTickLayoutGroup.enabled = false;
        }

        private int ConvertRange(int originalStart, int originalEnd, int newStart, int newEnd, int value)
        {
            // Linear remap with no clamping: an input past originalEnd maps past newEnd, and the
            // int cast truncates toward zero.
            double scale = (double)(newEnd - newStart) / (double)(originalEnd - originalStart);
            return (int)((double)newStart + (double)(value - originalStart) * scale);
        }

        public void SetObject(RTSBaseObjectUX obj, BuilderTerrain terrain)
        {
            this._rectTransform = base.GetComponent<RectTransform>();
            // _usingHealthOffset stays false when the visual has no Health_Offset child.
            Transform healthOffsetTransform = HealthIndicator.GetHealthOffsetTransform(obj);
            this._object = obj;
            if (healthOffsetTransform != null)
            {
                this.HealthOffset = healthOffsetTransform;
                this._usingHealthOffset = true;
            }
            this._terrain = terrain;
            base.name = string.Format("{0} (Health)", obj.Visual.name);
            // Every bar starts full, so the first AnimateProgress tweens the under-bars down from
            // 1 to the real ratio.
            this.HealthBarSlider.value = 1f;
            this.HealthUnderSlider.value = 1f;
            this.ArmorBarSlider.value = 1f;
            this.ArmorUnderSlider.value = 1f;
            this.UpdatePosition();
        }

        public static Transform GetHealthOffsetTransform(RTSBaseObjectUX ux)
        {
            // Returns null without searching when the object or its visual is missing.
            if (ux != null && ux.Visual != null)
            {
                return ELSANIA_Prefab.FindDeepChild(ux.Visual.gameObject.transform, "Health_Offset");
            }
            return null;
        }

        private void Start()
        {
            this.UpdatePosition();
            this._canvasGroup = base.gameObject.GetComponent<CanvasGroup>();
            this.CooldownSlider.gameObject.SetActive(false);
            this.HealthBarMask.enabled = false;
            // Set to true first so the setter does not return early and the alpha, bars and border
            // are really hidden.
            this._visible = true;
            this.Visible = false;
        }

        private void LateUpdate()
        {
            // Nothing happens until SetObject binds an object, and after OnDestroy clears it,
            // updates stop.
            if (this._object == null)
            {
                return;
            }
            RTSBattleObjectUX rtsbattleObjectUX = this._object as RTSBattleObjectUX;
            RTSBattleObject rtsbattleObject = this._object.SimObject as RTSBattleObject;
            if (rtsbattleObject != null)
            {
                float maxHP = rtsbattleObject.MaxHP.ToFloat();
                float hitpoints = rtsbattleObject.Hitpoints.ToFloat();
                float armor = rtsbattleObject.Armor.ToFloat();
                float maxArmor = 0f;
                // Max armor comes only from the battle UX. For other UX types it stays 0, so any
                // armor makes armor/maxArmor infinite, which AnimateProgress clamps to 1.
                if (rtsbattleObjectUX != null)
                {
                    maxArmor = rtsbattleObjectUX.MaxArmor.ToFloat();
                }
                // The bar shows when the object is damaged, its armor is partly spent, or the
                // simulation is in sandbox mode, provided it is neither dead nor a wall. Failing
                // that, it shows when AlwaysShowHealth is on, even for walls or dead objects, or
                // when it has a cooldown, is alive and the battle-start command is null.
                bool showBar = ((hitpoints < maxHP || (armor > 0f && armor < maxArmor) || rtsbattleObject.mSimulation.SandboxMode) && !rtsbattleObject.IsDead && !rtsbattleObject.IsWall) ? true : ((!HealthIndicator.AlwaysShowHealth) ? (this._hasCooldown && !rtsbattleObject.IsDead && EVVONEX.Anvil.Anvil.UxManager.StartBattleCmd == null) : true);
                bool visible = armor > 0f;
                this.Visible = showBar;
                if (showBar)
                {
                    this.AnimateProgress(this.HealthBarSlider, this.HealthUnderSlider, hitpoints / maxHP);
                    // The armor bar animates only while armor remains, so at zero armor it keeps
                    // its last value.
                    if (visible)
                    {
                        this.AnimateProgress(this.ArmorBarSlider, this.ArmorUnderSlider, armor / maxArmor);
                    }
                    // Repositioned every frame while shown, following the camera and the object's
                    // visual.
                    this.UpdatePosition();
                    if (this._object.IsBuilding && this._object.AnimatorHasElementalBuffed)
                    {
                        RTSBattleObjectUX rtsbattleObjectUX2 = this._object as RTSBattleObjectUX;
                        if (rtsbattleObjectUX2 != null && this._hasCooldown)
                        {
                            // While shown, the buff effects follow the flag each frame.
                            this.CooldownBuffedFX.gameObject.SetActive(rtsbattleObjectUX2.ElementalBuffFlagSet);
                            this.CooldownBuffedBorderFX.gameObject.SetActive(rtsbattleObjectUX2.ElementalBuffFlagSet);
                        }
                    }
                }
            }
        }

        private void AnimateProgress(Slider mainSlider, Slider underSlider, float to)
        {
            // Ratios above 1 are clamped to 1, and changes smaller than 0.01 are ignored, so tiny
            // differences start no tween.
            to = Mathf.Min(1f, to);
            float current = Math.Max(0f, mainSlider.value);
            if (Math.Abs((double)(current - to)) < 0.009999999776482582)
            {
                return;
            }
            this.Fader.SetIn();
            // The main slider jumps straight to the target while the under slider trails from its
            // own current value, showing the amount lost or gained.
            float value = underSlider.value;
            mainSlider.value = to;
            // Drops larger than 0.3 take 1.5 s and all others 0.75 s; for example, an under-bar
            // going from 0.9 to 0.5 drops 0.4, so it takes 1.5 s. A gain gives a negative
            // difference and takes 0.75 s. The 0.5 floor never applies because both choices exceed
            // it.
            float duration = Math.Max(0.5f, (value - to <= 0.30000001192092896) ? 0.75f : 1.5f);
            // Only one tween runs per under slider at a time. The previous one is cancelled, and
            // the next starts from wherever it stopped.
            bool isArmor = underSlider == this.ArmorUnderSlider;
            LTDescr previous = isArmor ? ((this._armorTweenId != -1) ? LeanTween.description(this._armorTweenId) : null) : this._tween;
            if (previous != null)
            {
                previous.cancel();
            }
            int id = LeanTween.value(base.gameObject, delegate(float f)
            {
                underSlider.value = f;
            }, value, to, duration).setEase(LeanTweenType.easeOutQuad).id;
            if (isArmor)
            {
                this._armorTweenId = id;
            }
            else
            {
                this._tweenId = id;
            }
            // Each change restarts the hide timer.
            this.FadeOut();
        }

        public void ToggleCooldown(bool on)
        {
            // Only turns the cooldown on; passing false leaves the current state.
            if (on)
            {
                this.CooldownSlider.gameObject.SetActive(true);
                this._hasCooldown = true;
            }
        }

        public void ToggleArmor(bool on)
        {
            if (on)
            {
                this.ArmorBarSlider.gameObject.SetActive(true);
                this._hasArmor = true;
            }
            else
            {
                this.ArmorBarSlider.gameObject.SetActive(false);
                this._hasArmor = false;
            }
        }

        public void UpdateCooldown(float to)
        {
            to = Mathf.Min(1f, to);
            float current = Math.Max(0f, this.CooldownSlider.value);
            float distance = Math.Abs(current - to);
            // The slider is updated even for tiny changes, but only a change of 0.01 or more shows
            // the fader and marks the cooldown, which also stops FadeOut from hiding the bar.
            this.CooldownSlider.value = to;
            if (distance < 0.009999999776482582)
            {
                return;
            }
            this.Fader.SetIn();
            this._hasCooldown = true;
        }

        private void FadeOut()
        {
            // With a cooldown the bar stays shown and no hide is scheduled.
            if (this._hasCooldown)
            {
                return;
            }
            if (this._fadeTween != null)
            {
                // Cancelling the earlier call means the hide happens 3.5 s after the most recent
                // change.
                this._fadeTween.cancel();
            }
            this._fadeId = LeanTween.delayedCall(base.gameObject, 3.5f, delegate()
            {
                this.Fader.Hide(null, false);
            }).id;
        }

        private void OnDestroy()
        {
            // Cancels all three LeanTween entries so none runs its callback against this
            // component's sliders or fader after destruction.
            if (this._tween != null)
            {
                this._tween.cancel();
            }
            if (this._fadeTween != null)
            {
                this._fadeTween.cancel();
            }
            LTDescr armorTween = (this._armorTweenId != -1) ? LeanTween.description(this._armorTweenId) : null;
            if (armorTween != null)
            {
                armorTween.cancel();
            }
            this._rectTransform = null;
            // Clearing _object makes any later LateUpdate return early.
            this._object = null;
            this._terrain = null;
            this.HealthOffset = null;
            this._canvasGroup = null;
        }

        public Slider HealthBarSlider;

        /// <summary>
        /// Trailing bar behind the main health slider, tweened by AnimateProgress.
        /// </summary>
        public Slider HealthUnderSlider;

        /// <summary>
        /// Shown and hidden together with the sliders by the Visible setter.
        /// </summary>
        public GameObject HealthBarBoarder;

        public Slider CooldownSlider;

        public RectMask2D HealthBarMask;

        public Image HealthBarImage;

        public Image HealthUnderSliderImage;

        /// <summary>
        /// Shown on each change and hidden by FadeOut's delayed call.
        /// </summary>
        public BFFader Fader;

        /// <summary>
        /// Passed to UIHelpers.SetupContainer together with its own parent and the health tick
        /// count.
        /// </summary>
        public GameObject TickMark;

        public HorizontalLayoutGroup TickLayoutGroup;

        public Slider ArmorBarSlider;

        public Slider ArmorUnderSlider;

        public RectMask2D ArmorBarMask;

        public Image ArmorBarImage;

        public Image ArmorUnderSliderImage;

        public GameObject ArmorTickMark;

        public HorizontalLayoutGroup ArmorTickLayoutGroup;

        public GameObject CooldownBuffedFX;

        public GameObject CooldownBuffedBorderFX;

        /// <summary>
        /// Set by SetObject when the visual has a Health_Offset child; its position and scale then
        /// drive placement.
        /// </summary>
        public Transform HealthOffset;

        private RectTransform _rectTransform;

        /// <summary>
        /// Null until SetupBar runs, which is how UpdatePosition knows to run it.
        /// </summary>
        private RectTransform _parentRect;

        private RTSBaseObjectUX _object;

        private BuilderTerrain _terrain;

        private CanvasGroup _canvasGroup;

        private bool _usingHealthOffset;

        private bool _visible;

        /// <summary>
        /// Set by ToggleCooldown or UpdateCooldown and never cleared here; it stops FadeOut and
        /// changes SetupBar's sizing.
        /// </summary>
        private bool _hasCooldown;

        private bool _fading;

        /// <summary>
        /// Set by ToggleArmor and read only in SetupBar.
        /// </summary>
        private bool _hasArmor;
}
