/*
 * Shows looping arrows and a glow over a building whose card can be upgraded, and keeps the
 * indicator over the building on screen. SetBuilding decides upgradability from stars and tokens,
 * or for temples from a fuse command's evaluation, and forces it off while the quest manager hides
 * the upgrade chevron. The arrow loop reschedules itself and records every tween id in
 * _upgradeTweens, so StopUpgradeArrows and OnDestroy can cancel it as a whole. LateUpdate hides
 * the indicator during construction and otherwise repositions it.
 */
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;

public class BuildingUpgradableIndicator : MonoBehaviour
{
    #region Public Vars
    [Header("Contextual Upgrade Arrows")]
    public GameObject UpgradeArrowsPanel;
    public List<CanvasGroup> UpgradeArrows;
    public GameObject GlowPrefab;
    #endregion

    #region Private Vars
    /// <summary>
    /// Ids of pending arrow tweens and delayed calls; replaced by a fresh list after each cancel.
    /// </summary>
    private System.Collections.Generic.List<int> _upgradeTweens;
    private RectTransform _rectTransform;

    // Bound to some specific BuilderBuilding object.
    private RTSBuilderObjectUX _building = null;
    private BuilderTerrain _terrain;

    private bool _usingOffset = false;
    /// <summary>
    /// Direct child named "Indicator" on the building visual; when found, its world position places
    /// the indicator.
    /// </summary>
    private Transform _offset;

    /// <summary>
    /// Set in SetBuilding; SetUpgradable also checks it, so outside calls cannot show arrows while
    /// it is false.
    /// </summary>
    private bool canUpgrade = false;

    #endregion

    #region Properties
    public RTSBuilderObjectUX Building { get { return _building; } }
    #endregion

    #region Methods

    private void UpdatePosition()
    {
        // Make sure our building is teed up, and still exists.
        if (_terrain == null || _terrain.ActiveCamera == null ||
            _building == null || _building.Visual == null || _building.Visual.transform == null) return;

        float scale = _terrain.ActiveCameraControl.GetCurrentScale();
        Vector3 position;
        // If we have an offset indicator for where the icon should be placed, use that.
        if (_usingOffset)
        {
            position = UIHelpers.WorldToScreenPoint(_terrain.ActiveCamera, _offset.position);
            _rectTransform.localScale = _offset.localScale;
        }
        else
        {
            position = UIHelpers.PositionOffsetFromWorldObject(_terrain.ActiveCamera, _building.Visual, transform, Vector3.zero);
            // Without the marker, the indicator sits 50 units above the building's projected
            // position.
            position.y += 50f;
        }
        if (Building.ProtoUnit.Tags[EVVONEX.PELMEVEL.RTS.ProtoData.ProtoUnitTag.Headquarters])
        {
            scale *= 1.5f;
            // Headquarters are lifted a further 100, so 150 in total without a marker.
            position.y += 100f;
        }
        _rectTransform.position = position;

        // Object scale ends fixed at 0.75 whatever the camera zoom.
        gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
    }

    private void OnDestroy()
    {
        _building = null;
        _terrain = null;
        StopUpgradeArrows();
        // StopUpgradeArrows has just filled a new list with fade-out tweens; this cancels those
        // too.
        LeanTween.cancelAll(_upgradeTweens);
    }

    public void SetBuilding(RTSBuilderObjectUX building, BuilderTerrain terrain)
    {
        _rectTransform = GetComponent<RectTransform>();
        _building = building;

        // Only buildings that are not expansion blockers get upgrade state; for others _terrain is
        // not assigned here.
        if (_building.IsBuilding && !_building.ProtoBuilding.IsExpansionBlocker)
        {
            _terrain = terrain;
            RTSCardInstanceData data = EVVONEX.Anvil.Anvil.BuilderSim.CardManager.GetInstance(_building.CardId);

            if (data == null)
            {
                // Without a card instance this returns before the marker lookup and positioning.
                return;
            }

            // Example: not at max stars, with 10 tokens against a cost of 10 for the current
            // stars, gives true.
            canUpgrade = !data.IsMaxStars() && data.TokenCount >= data.Proto.GetTokensForLevel(data.Stars);

            // For temples the token rule is overridden; only the FuseCardCommand evaluation
            // decides.
            if (data.IsTemple)
            {
                FuseCardCommand cmd = new FuseCardCommand(data.CardId);
                BuilderUserCommand.EvalResult result = cmd.EvaluateExecute(EVVONEX.Anvil.Anvil.BuilderSim);

                if (result.Passed)
                {
                    canUpgrade = true;
                }
                else
                {
                    canUpgrade = false;
                }
            }

            
            if (EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsButtonHidden("UpgradeChevron")) // The chevrons are hidden, let's lie about being able to upgrade.
            {
                canUpgrade = false;
            }
            
            if (canUpgrade)
            {
                SetUpgradable(true);
            }
            else
            {
                StopUpgradeArrows();
            }

            if (building?.Visual == null)
            {
                _offset = null;
                _usingOffset = false;
            }
            else
            {
                _offset = building.Visual.gameObject.transform.Find("Indicator");

                _usingOffset = _offset != null;
            }
        }

        // Also reached for non-buildings, where an unassigned terrain makes it return at once.
        UpdatePosition(); // Set everything up to be proper.
    }

    /// <summary>
    /// Unity calls LateUpdate only on active objects, so inactive ones are refreshed here;
    /// unit-training buildings always are, which runs it twice when they are inactive.
    /// </summary>
    public void PublicUpdate()
    {
        if(Building.ProtoBuilding.CanTrainUnits)
            LateUpdate();

        if (gameObject.activeSelf)
            return;

        LateUpdate();
    }

    private void LateUpdate()
    {
        if (EVVONEX.Anvil.Anvil.BuilderSim == null) return;
        var sim = EVVONEX.Anvil.Anvil.BuilderSim;

        var resource = _building.SimObject as RTSBuilderObject;
        bool needsUpdate = false;

        // A missing sim object or ongoing construction deactivates the indicator; this class does
        // not activate it again.
        if (resource == null || resource.IsUnderConstruction)
        {
            if (gameObject.activeSelf)
                gameObject.SetActive(false);
            return; // Don't even bother.
        }
        else
        {
            needsUpdate = true;
        }

        if (needsUpdate)
        {
            UpdatePosition();
        }
    }

    private void PlayUpgradeGlow()
    {
        if(_building == null) return;
        // The glow spawns under the visual's Health_Offset child; if that or the prefab is
        // missing, nothing plays.
        GameObject parentIndicator = _building.Visual.gameObject.GetNamedChild("Health_Offset");
        GameObject glowPrefab = GlowPrefab;

        if (parentIndicator == null || glowPrefab == null) return;
        ELSANIA_Prefab.Spawn(GlowPrefab, parentIndicator, true, true, false, true);
    }

    public void SetUpgradable(bool upgradable)
    {
        if (_building == null) return;

        if (upgradable && canUpgrade)
        {
            PlayUpgradeGlow();
            PlayUpgradeArrows();
            // Stops the loop after 15 seconds; this call's id is not added to _upgradeTweens, so
            // canceling that list leaves it pending.
            LeanTween.delayedCall(15f, StopUpgradeArrows); // play for some time...
        }
        else
        {
            StopUpgradeArrows();
        }
    }

    private void PlayUpgradeArrows()
    {

        int arrowCount = UpgradeArrows.Count;
        for (int i = 0; i < arrowCount; i++)
        {
            var upArrow = UpgradeArrows[i];
            upArrow.alpha = 0f;
        }
        float initialDelay = 0f;

        
        // Cancels the previous cycle, so a restart never stacks two loops.
        LeanTween.cancelAll(_upgradeTweens);
        _upgradeTweens = new System.Collections.Generic.List<int>();
        for (int i = 0; i < arrowCount; i++)
        {
            CanvasGroup arrow = UpgradeArrows[i];
            arrow.alpha = 0f;
            // Each arrow fades in over 0.5s, holds 0.5s, then fades out over 0.5s; fade-out ids
            // are added from the completion callback.
            _upgradeTweens.Add(
                LeanTween.value(arrow.gameObject, (f) => { arrow.alpha = f; }, 0f, 1f, 0.5f)
                .setDelay(initialDelay)
                .setOnComplete(() =>
                {
                    _upgradeTweens.Add(
                        LeanTween.value(arrow.gameObject, (f) => { arrow.alpha = f; }, 1f, 0f, 0.5f)
                        .setDelay(0.5f)
                        .id);
                })
                .id
                );
            // With three arrows, the fade-ins start at 0, 0.5 and 1.0 seconds.
            initialDelay += 0.5f;
        }

        UpgradeArrowsPanel.SetGameObjectActive(true);

        // With three arrows initialDelay ends at 1.5, so the next cycle starts at 2.5s, just as
        // the last fade-out finishes.
        _upgradeTweens.Add(LeanTween.delayedCall(initialDelay + 1f, PlayUpgradeArrows).id); // play loop...
    }

    private void StopUpgradeArrows()
    {
        LeanTween.cancelAll(_upgradeTweens);
        _upgradeTweens = new System.Collections.Generic.List<int>();

        if (UpgradeArrows != null)
        {
            int arrowCount = UpgradeArrows.Count;
            for (int i = 0; i < arrowCount; i++)
            {
                if (UpgradeArrows[i] == null) continue;
                CanvasGroup arrow = UpgradeArrows[i];
                // Fades from the current alpha, so an arrow caught halfway fades from where it is.
                float origAlpha = arrow.alpha;
                _upgradeTweens.Add(
                    LeanTween.value(arrow.gameObject, (f) => { arrow.alpha = f; }, origAlpha, 0f, 0.5f)
                    .setOnComplete(() =>
                    {
                        // Each arrow's completion hides the whole panel, so the first one to
                        // finish hides it.
                        UpgradeArrowsPanel.SetGameObjectActive(false);
                    })
                    .setDelay(0f)
                    .id
                    );
            }
        }
    }

    #endregion
}
