/*
 * Drives a UI widget that shows one kind of game value, chosen by ResourceType, as text and
 * optionally as a slider. Awake, and Update when AutoUpdate is on, call RefreshData. RefreshData
 * reads the current amount and limit from Anvil.BuilderSim or Anvil.BattleSim and passes them to
 * an UpdateValue overload. UpdateValue either writes the numbers at once (force) or starts a
 * LeanTween from mPreviousValue to the new target. UpdateTween redraws on each tween step, and
 * FinishTween settles on mTargetValue and fades out the shared loop sound. The fields
 * mPreviousValue, mTargetValue and mPreviousLimit carry state between these calls, with -1 meaning
 * not yet set.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceWidgetAnvil : MonoBehaviour
{
    public Button AddMoreButton;
    
    /// <summary>
    /// Selects the branch taken in RefreshData, Update and OnClick. The lowercase member name also
    /// builds the sprite tag in UpdateValue(int, bool), so renaming a member changes which sprite
    /// is looked up.
    /// </summary>
    public enum ResourceTypes
    {
        Gold = 0,
        Wood,
        Stone,
        Iron,
        Gems,
        Builders,
        Dust,
        Food,
        Trophies,
        PlayerXP,
        Mana,
        Favor,
        StolenGold,
        StolenWood,
        Social,
        Ichor,
        Keys,
        Player,
        Connections,
        GodXP,
        Boost,
        Glory,
        BuildingMana
    }

    /// <summary>
    /// When set and ResourceValue has a sprite asset, the forced path of UpdateValue(int, bool)
    /// puts a sprite named after the lowercase ResourceType in front of the number.
    /// </summary>
    public bool UseSpriteAsset;
    /// <summary>
    /// Read only by the PlayerXP branch of Update, which wraps the level in the localized "Lvl {0}"
    /// format.
    /// </summary>
    public bool UseLvLPrefix;
    /// <summary>
    /// When set, a zero is drawn as "-", both in the PlayerXP branch of Update and in the forced
    /// path of UpdateValue(int, bool).
    /// </summary>
    public bool ZeroAsDesh;
    private Mesh mProgressBarMesh;
    public Slider ProgressBar;
    public Image GlowImage;
    public TextMeshProUGUI ResourceSubValue;
    public TextMeshProUGUI NextText;
    public ResourceTypes ResourceType;
    public TextMeshProUGUI ResourceValue;
    public Transform TickMarkParent;
    public Image TickMarkPrefab;
    public GameObject BoostedIcon;
    /// <summary>
    /// When true, Awake does a forced RefreshData and Update polls RefreshData every frame. When
    /// false, the widget changes only through its public methods.
    /// </summary>
    public bool AutoUpdate = true;
    public List<float> Glow_Threshholds = new List<float>();
    public string God;
    /// <summary>
    /// Overlay sliders for GhostBuildingManaValue's preview: the light one shows a gain, and the
    /// dark one shows the value before a loss.
    /// </summary>
    public Slider ProgressBarGhostLight;
    public Slider ProgressBarGhostDark;
    public ParticleSystem pulseParticles;
    private bool mAllowInteraction = true;
    

    /// <summary>
    /// Static, so every widget instance shares one counting loop sound. UpdateValue starts it for
    /// Gold or Wood only when none is playing, and whichever FinishTween runs first fades it out
    /// and clears it.
    /// </summary>
    private static AudioObject mResourceLoopSound;

    [Header("God Specifics")]
    public ParticleSystem HadesSoulFX;

    /// <summary>
    /// Set once in Awake. When true, capped values are written as value/limit, and the Stolen types
    /// then overwrite that text with the limit alone.
    /// </summary>
    private bool _showMax;
    /// <summary>
    /// While true, Update skips its refresh so the ghost preview set by GhostBuildingManaValue is
    /// not overwritten. EndGhost clears it.
    /// </summary>
    public bool ShowGhost;

    public bool AllowInteraction
    {
        get { return mAllowInteraction; }
        set { mAllowInteraction = value; }
    }


    // Use this for initialization
    void Awake()
    {
        // True only for StolenGold or StolenWood while BattleSim exists and BuilderSim has no
        // generated battle. It is computed before the first RefreshData, so that first forced draw
        // already uses the right text format.
        _showMax = (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood) &&
                   Anvil.BattleSim != null && Anvil.BuilderSim.GeneratedBattle == null;

        // Starts hidden; RefreshData turns it on for Gold or Wood whenever the builder sim reports
        // that resource boosted.
        if (BoostedIcon != null)
        {
            BoostedIcon.SetActive(false);
        }

        if (AutoUpdate)
        {
            // Forced, so the first values are written directly instead of tweening up from the -1
            // starting state.
            RefreshData(true);
        }
        
        

        // Nine marks at 0.1 through 0.9 split mana bars into tenths; the ends at 0 and 1 get no
        // mark.
        if (ResourceType == ResourceTypes.Mana || ResourceType == ResourceTypes.BuildingMana)
        {
            for (int i = 1; i < 10; i++)
            {
                AddTickMark(i * 0.1f);    
            }
        }
    }

    /// <summary>
    /// Previews a change to building mana without touching the sim. Remaining mana is the temple
    /// level's ManaAvailableInBuilder minus the mana used, and each bar is a fraction of that cap.
    /// Example: cap 100 and 40 used gives 60. A change of +20 puts the light bar at 0.8. A change
    /// of -20 puts the dark bar at 0.6 and the main bar at 0.4, so the strip between them shows
    /// what would be spent. A change of zero only activates the light slider.
    /// </summary>
    public void GhostBuildingManaValue(float valueChange)
    {
        ShowGhost = true;

        int max = Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder.ToInt();
        int value = max - Anvil.BuilderSim.GetBuildingManaUsed();
        float expectedValue = value + valueChange;
        
        ProgressBarGhostLight.SetGameObjectActive(true);
        if (valueChange > 0)
        {
            ProgressBarGhostLight.value = expectedValue / max;
            ProgressBarGhostDark.value = 0;
        }
        else if (valueChange < 0)
        {
            ProgressBarGhostLight.value = 0;
            ProgressBarGhostDark.value = (float)value / max;
            ProgressBar.value = expectedValue / max;
        }
    }
    
    /// <summary>
    /// Ends a preview started by GhostBuildingManaValue and does a forced RefreshData, so the main
    /// bar goes back to the real value without a tween.
    /// </summary>
    public void EndGhost(bool change, bool up)
    {
        //Check to see if we are destroyed
        Action a = () =>
        {
            // Unity overloads equality so a destroyed component compares equal to null; a call on
            // a destroyed widget therefore does nothing.
            if (this != null)
            {
                if (ProgressBar != null && ProgressBarGhostLight != null)
                {
                    ShowGhost = false;
                    ProgressBarGhostLight.value = 0;
                    RefreshData(true);
                }
            }
        };
        a();
    }

    /// <summary>
    /// Places a copy of TickMarkPrefab at a fraction of TickMarkParent's rect width, measured from
    /// the parent's pivot. Example: where 0.3 on a parent 200 wide gives x = 60. The position is
    /// set before SetParent with worldPositionStays false, so the value is kept as the local
    /// position under the parent.
    /// </summary>
    public GameObject AddTickMark(float where)
    {
        var tick = Instantiate(TickMarkPrefab);
        tick.gameObject.SetActive(true);
        tick.transform.localPosition =
            new Vector3(
                where * TickMarkParent.transform.GetComponent<RectTransform>().rect.width,
                0,
                0);
        tick.transform.SetParent(TickMarkParent, false);
        return tick.gameObject;
    }

    public void AddGlowThreshhold(float where)
    {
        Glow_Threshholds.Add(where);
    }

    /// <summary>
    /// Last limit given to a capped UpdateValue. A value of -1 means no limit, and the text shows a
    /// plain number.
    /// </summary>
    public float mPreviousLimit = -1;
    /// <summary>
    /// Value currently on screen, moved step by step by UpdateTween. A value of -1 means nothing
    /// has been drawn, which makes the capped UpdateValue run even when the target is unchanged.
    /// For PlayerXP, UpdatePlayerXP stores the raw XP here instead.
    /// </summary>
    public float mPreviousValue = -1;
    [Header("FX")] public Vector3 pulseSize = new Vector3(1.1f, 1.1f, 1.1f);

    /// <summary>
    /// Shows the player's rank level in both texts and fills the bar with progress inside the
    /// current rank. It returns early when XP equals mPreviousValue, so work happens only after XP
    /// changes. Example: the current rank needs 100 XP, the next needs 300 and the player has 250,
    /// so the bar is (250-100)/(300-100) = 0.75. With no next rank the bar stays full at 1.
    /// </summary>
    public void UpdatePlayerXP(RTSBuilderSim sim)
    {
        if (sim == null)
        {
            return;
        }

        var xp = sim.PlayerXp;
        if (xp == mPreviousValue)
        {
            return;
        }

        mPreviousValue = xp;

        var rankData = RTSData.LoadedData.GetPlayerRankForXp(xp);
        string val = string.Format("{0}", rankData.Level);
        ResourceSubValue.SetText(val);
        ResourceValue.SetText(val);

        if (ProgressBar != null)
        {
            float value = 1.0f;
            var nextLevel = RTSData.LoadedData.GetNextPlayerRankForXp(xp);
            if (nextLevel != null)
            {
                int currentXp = xp - rankData.RequiredXp;
                int neededXp = nextLevel.RequiredXp - rankData.RequiredXp;
                value = currentXp / (float) neededXp;
            }

            ProgressBar.value = value;
        }
    }


    /// <summary>
    /// Tween duration in seconds passed to LeanTween.value; RefreshData lowers it to 0.2 for mana
    /// and stolen resources.
    /// </summary>
    public float mRollSpeed = 1.0f;

    /// <summary>
    /// Value the running tween is heading to. Update compares it with mPreviousValue to tell
    /// whether a roll is still in progress.
    /// </summary>
    float mTargetValue = -1;

    
    
    /// <summary>
    /// Polls RefreshData without force each frame. While the displayed value still differs from the
    /// target, it then redraws the text from mPreviousValue.
    /// </summary>
    void Update()
    {
        if (Anvil.BuilderSim == null)
            return;
        if (AutoUpdate)
        {
            if (!ShowGhost)
            {
                RefreshData(false);
                if (mPreviousValue != mTargetValue)
                {
                    if (ResourceValue != null)
                    {
                        // With a limit, the value goes in the main text and the max in the sub
                        // text. When there is no sub text, the main text shows value/limit if
                        // _showMax is set.
                        if (mPreviousLimit != -1)
                        {
                            ResourceValue.SetText(((int) mPreviousValue).ToString());
                            if (ResourceSubValue != null)
                                ResourceSubValue.SetText(
                                    RTSData.LocStringFormat("Max: {0}", (int) mPreviousLimit));
                            else
                                ResourceValue.SetText(_showMax
                                    ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                                    : ((int) mPreviousValue).ToString());

                            // Under _showMax, the Stolen types end up showing only the limit,
                            // replacing the text just written.
                            if (_showMax)
                            {
                                if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                                {
                                    ResourceValue.SetText(((int) mPreviousLimit).ToString());
                                }
                            }
                        }
                        else
                        {
                            // Without a limit, PlayerXP reads the level fresh from the sim rather
                            // than using mPreviousValue, which for this type holds raw XP.
                            switch (ResourceType)
                            {
                                case ResourceTypes.PlayerXP:
                                    int xp = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level;
                                    // A level of zero is drawn as a dash, with or without the Lvl
                                    // prefix.
                                    if (ZeroAsDesh && xp == 0)
                                    {
                                        ResourceValue.SetText(UseLvLPrefix ? RTSData.LocStringFormat("Lvl {0}", "-").ToString() : "-");
                                    }
                                    else
                                    {
                                        ResourceValue.SetText(UseLvLPrefix
                                            ? RTSData.LocStringFormat("Lvl {0}", xp).ToString()
                                            : xp.ToString());
                                    }
                                    break;
                                default:
                                    // Other types without a limit show the rolling value.
                                    ResourceValue.SetText(_showMax
                                    ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                                    : ((int) mPreviousValue).ToString());

                            if (_showMax)
                            {
                                if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                                {
                                    ResourceValue.SetText(((int) mPreviousLimit).ToString());
                                }
                            }
                                        break;
                            }
                        }
                    }
                }
            }
        }
    }
    
    
    int mPreviousBoostSeconds = -1;

    /// <summary>
    /// Reads the current value for ResourceType and sends it to the matching UpdateValue overload.
    /// Force skips the tween and writes the values at once. Iron, Dust, Food, Favor, GodXP and
    /// Glory have no case here, so those widgets are never refreshed by this method.
    /// </summary>
    void RefreshData(bool force=false)
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (builderSim == null)
            return;

        RTSBattleSim battleSim = Anvil.BattleSim;
        
        switch (ResourceType)
        {
            // Writes the player and guild names straight to the texts with no tween. The sub text
            // is cleared when there is no guild.
            case ResourceTypes.Player:
                ResourceValue.SetText(Anvil.BuilderSim.Player.Name);

                if (GuildManagerUX.Instance.CurrentGuild != null)
                {
                    ResourceSubValue.SetText(GuildManagerUX.Instance.CurrentGuild.Name);
                }
                else
                {
                    ResourceSubValue.SetText(String.Empty);
                }

                break;
            // Gems, Keys, Social and Trophies have no cap and use the single-value overload, which
            // leaves mPreviousLimit as it was. Social reads the aether resource.
            case ResourceTypes.Gems:
                FixedPointNumber gems = builderSim.GetResourceAmount(RTSResource.gems);
                UpdateValue(gems.ToInt(), force);
                break;
            case ResourceTypes.Keys:
                FixedPointNumber keys = builderSim.GetResourceAmount(RTSResource.keys);
                UpdateValue(keys.ToInt(), force);
                break;
            case ResourceTypes.Social:
                FixedPointNumber social = builderSim.GetResourceAmount(RTSResource.aether);
                UpdateValue(social.ToInt(), force);
                break;
            // Capped resources pass both amount and cap so the bar can show the fraction.
            case ResourceTypes.Ichor:
                FixedPointNumber ichor = builderSim.GetResourceAmount(RTSResource.ichor);
                FixedPointNumber ichorCap = builderSim.GetResourceCap(RTSResource.ichor);
                UpdateValue(ichor.ToInt(), ichorCap.ToInt(), force);
                break;
            case ResourceTypes.Gold:
                FixedPointNumber gold = builderSim.GetResourceAmount(RTSResource.gold);
                FixedPointNumber goldCap = builderSim.GetResourceCap(RTSResource.gold);
                UpdateValue(gold.ToInt(), goldCap.ToInt(), force);
                if (BoostedIcon != null)
                {
                    BoostedIcon.SetActive(builderSim.IsResourceBoosted(RTSResource.gold));
                }

                break;
            case ResourceTypes.Wood:
                FixedPointNumber wood = builderSim.GetResourceAmount(RTSResource.wood);
                FixedPointNumber woodCap = builderSim.GetResourceCap(RTSResource.wood);
                UpdateValue(wood.ToInt(), woodCap.ToInt(), force);
                if (BoostedIcon != null)
                {
                    BoostedIcon.SetActive(builderSim.IsResourceBoosted(RTSResource.wood));
                }

                break;
            case ResourceTypes.Stone:
                FixedPointNumber stone = builderSim.GetResourceAmount(RTSResource.stone);
                FixedPointNumber stoneCap = builderSim.GetResourceCap(RTSResource.stone);
                UpdateValue(stone.ToInt(), stoneCap.ToInt(), force);
                break;
            case ResourceTypes.Trophies:
                FixedPointNumber trophies = builderSim.GetResourceAmount(RTSResource.trophies);
                UpdateValue(trophies.ToInt(), force);
                break;
            case ResourceTypes.PlayerXP:
                UpdatePlayerXP(builderSim);
                break;
            // Reads the attacking army's power points from the battle sim. When current is above
            // max, HadesSoulFX starts and ExtraManaStart is raised. The isPlaying checks make the
            // start and end events fire only on the transition, not every frame.
            case ResourceTypes.Mana:
                var currentMana = battleSim.mAttackingArmy.CurrentPowerPoints;
                var maxMana = battleSim.mAttackingArmy.MaxPowerPoints;
                mRollSpeed = 0.2f;
                
                UpdateValue(currentMana, maxMana, force);

                if (currentMana > maxMana)
                {
                    if (!HadesSoulFX.isPlaying)
                    {
                        HadesSoulFX.Play();
                        Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ExtraManaStart);
                    }
                }
                else
                {
                    if (HadesSoulFX.isPlaying)
                    {
                        HadesSoulFX.Stop();
                        Anvil.ActiveUX.RaiseEvent(RTSBaseModeUX.RTSUXEventType.ExtraManaEnd);
                    }
                }

                break;
            
            // The remaining mana (available minus used) is passed as the value, and the available
            // total as the limit. Example: 100 available with 30 used shows 70 of 100.
            case ResourceTypes.BuildingMana:
                var currentBuildingMana = Anvil.BuilderSim.GetProtoTempleLevel().ManaAvailableInBuilder.ToInt();
                var currentManaUsed = Anvil.BuilderSim.GetBuildingManaUsed();
                var maxBuildingMana = currentBuildingMana-currentManaUsed;
                mRollSpeed = 0.2f;
                
                UpdateValue(maxBuildingMana, currentBuildingMana, force);

                break;
            // Returns early when there is no battle. At the player's leaderboard tier, the cap is
            // what GetInstantResourceStolen gives for the battle's whole TotalGoldAwarded. The
            // value is the same function applied to what the battle sim has rewarded so far, and
            // both are rounded up.
            case ResourceTypes.StolenGold:
                if (battleSim == null)
                    return;

                var battle = battleSim.GeneratedBattle;
                if (battle == null)
                    return;

                var leaderboardTier = Anvil.BuilderSim.GetProtoLeaderboardTier();

                int cap =
                    FixedPointNumber.CeilToInt(RTSBuilderSim.GetInstantResourceStolen(leaderboardTier,
                        FixedPointNumber.Create(battle.TotalGoldAwarded), RTSResource.gold, battle.IsPvE));

                mRollSpeed = 0.2f;
                UpdateValue(
                    FixedPointNumber.CeilToInt(RTSBuilderSim.GetInstantResourceStolen(leaderboardTier,
                        battleSim.TotalGoldRewarded, RTSResource.gold, battle.IsPvE)), cap, force);
                break;
            // Same steps as StolenGold, using the wood totals.
            case ResourceTypes.StolenWood:
                if (battleSim == null)
                    return;

                var battleW = battleSim.GeneratedBattle;
                if (battleW == null)
                    return;

                var leaderboardTierW = Anvil.BuilderSim.GetProtoLeaderboardTier();

                int capW =
                    FixedPointNumber.CeilToInt(RTSBuilderSim.GetInstantResourceStolen(leaderboardTierW,
                        FixedPointNumber.Create(battleW.TotalWoodAwarded), RTSResource.wood, battleW.IsPvE));

                mRollSpeed = 0.2f;
                UpdateValue(
                    FixedPointNumber.CeilToInt(RTSBuilderSim.GetInstantResourceStolen(leaderboardTierW,
                        battleSim.TotalWoodRewarded, RTSResource.wood, battleW.IsPvE)), capW, force);
                break;
            // Shows the friend count over connection slots as text only, and holds the bar at 0.
            case ResourceTypes.Connections:
                int slots = builderSim.ConnectionSlots;
                ResourceValue.SetText(String.Format("{0}/{1}", FriendManagerUX.Instance.TotalFriends, slots));

                if (ProgressBar != null)
                {
                    ProgressBar.value = 0;
                }

                break;
            // When a boost card instance exists, shows the time left until the consume command's
            // RealTime as h:mm:ss. The bar is the fraction of the level-1 proto Duration still
            // left. Example: 1800 seconds left of 3600 gives 0:30:00 and 0.5. TimeSpan.Hours
            // excludes whole days.
            case ResourceTypes.Boost:
                var cardInstanceData = builderSim.CardManager.GetInstance(builderSim.BoostCard);
                if (cardInstanceData != null)
                {
                    TimeSpan span = builderSim.BoostCardConsumeCommand.RealTime - builderSim.Now;
                    int hours = span.Hours;
                    int minutes = span.Minutes;
                    int seconds = span.Seconds;

                    ResourceValue.SetText(string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds));
                    var data = (ProtoEconomicBoost)cardInstanceData.Proto.GetProtoForLvl(1);
                    ProgressBar.value = (float)(span.TotalSeconds / data.Duration.ToInt());
                }
                else
                {
                    // Without a card, the text invites a purchase and the bar is left unchanged.
                    ResourceValue.SetText(RTSData.LocString("Buy Boost"));
                }

                break;
        }
    }

    /// <summary>
    /// Tween completion callback. It snaps the display to mTargetValue, sets the bar to
    /// value/limit, hides the glow that UpdateTween lit while counting up, and fades the shared
    /// loop sound over 0.5 seconds.
    /// </summary>
    void FinishTween()
    {
        mPreviousValue = mTargetValue;

        if (mPreviousLimit != -1)
        {
            ResourceValue.SetText(((int) mPreviousValue).ToString());
            if (ResourceSubValue != null)
                ResourceSubValue.SetText(RTSData.LocStringFormat("Max: {0}", (int) mPreviousLimit));
            else
                ResourceValue.SetText(_showMax
                    ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                    : ((int) mPreviousValue).ToString());
            if (_showMax)
            {
                if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                {
                    ResourceValue.SetText(((int) mPreviousLimit).ToString());
                }
            }

            if (ProgressBar != null)
            {
                ProgressBar.value = mPreviousValue / mPreviousLimit;

                if (GlowImage != null)
                {
                    GlowImage.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            ResourceValue.SetText(((int) mPreviousValue).ToString());
        }
        
        

        // Cleared after fading so the next Gold or Wood change can start a fresh loop.
        if (mResourceLoopSound != null)
        {
            mResourceLoopSound.FadeOut(0.5f);
            mResourceLoopSound = null;
        }
    }


    /// <summary>
    /// LeanTween calls this on each step with the interpolated value, and the text and bar are
    /// redrawn from it. The glow turns on only while counting toward a larger target, so decreases
    /// never glow.
    /// </summary>
    void UpdateTween(float value)
    {
        mPreviousValue = value;

        if (mPreviousLimit != -1)
        {
            ResourceValue.SetText(((int) mPreviousValue).ToString());
            if (ResourceSubValue != null)
                ResourceSubValue.SetText(RTSData.LocStringFormat("Max: {0}", (int) mPreviousLimit));
            else
                ResourceValue.SetText(_showMax
                    ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                    : ((int) mPreviousValue).ToString());
            if (_showMax)
            {
                if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                {
                    ResourceValue.SetText(((int) mPreviousLimit).ToString());
                }
            }

            if (ProgressBar != null)
            {
                // Example: 250 of a 1000 limit gives 0.25.
                var currentValue = mPreviousValue / mPreviousLimit;
                ProgressBar.value = currentValue;
                if (GlowImage != null)
                {
                    if (mTargetValue > mPreviousValue)
                    {
                        GlowImage.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            ResourceValue.SetText(((int) mPreviousValue).ToString());
        }
    }

    /// <summary>
    /// Main path for capped values. It runs when the target or limit changed, when nothing has been
    /// drawn yet, or when forced. A forced call jumps mPreviousValue to the new value. Otherwise
    /// any running tween on this object is cancelled, and a new one rolls from the displayed value
    /// over mRollSpeed seconds, so rapid changes continue from wherever the number currently is.
    /// </summary>
    void UpdateValue(int newValue, int newLimit, bool force_ = false)
    {
        if (newValue != mTargetValue || newLimit != mPreviousLimit || mPreviousValue == -1 || force_)
        {
            if (force_)
            {
                mPreviousValue = newValue;
            }
            else
            {
                switch (ResourceType)
                {
                    case ResourceTypes.Gold:
                    case ResourceTypes.Wood:
                        // Only Gold and Wood get the counting loop sound, and only when the shared
                        // sound is not already playing.
                        if (mResourceLoopSound == null) mResourceLoopSound = BFAudioManager.PlaySound("ui_rewards_counter_loop_resources");
                        break;
                }
                // Cancelling first stops two tweens from feeding UpdateTween competing values.
                LeanTween.cancel(gameObject);
                LeanTween.value(gameObject, mPreviousValue, newValue, mRollSpeed).setOnUpdate(UpdateTween)
                    .onComplete += FinishTween;
            }

            // Stored on both paths, so Update and the tween callbacks see the new target and
            // limit.
            mTargetValue = newValue;
            mPreviousLimit = newLimit;

            // Text is written here only on forced calls that have a limit. Unforced calls leave
            // the text to UpdateTween and FinishTween.
            if (ResourceValue != null)
                if (force_ && mPreviousLimit != -1)
                {
                    ResourceValue.SetText(newValue.ToString());
                    if (ResourceSubValue != null)
                        ResourceSubValue.SetText(RTSData.LocStringFormat("Max: {0}", mPreviousLimit));
                    else
                    {
                        // Mana types show just the number, even when there is no sub text.
                        if (ResourceType == ResourceTypes.Mana || ResourceType == ResourceTypes.BuildingMana)
                        {
                            ResourceValue.SetText(((int)mPreviousValue).ToString());
                        }
                        else if(mPreviousLimit != -1)
                        {
                            ResourceValue.SetText(_showMax
                                ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                                : ((int) mPreviousValue).ToString());
                        }
                        if (_showMax && mPreviousLimit != -1)
                        {
                            if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                            {
                                ResourceValue.SetText(((int) mPreviousLimit).ToString());
                            }
                        }
                    }
                }

            // Forced calls set the bar at once. Example: 70 of 100 gives 0.7.
            if (ProgressBar !=null)
            if (force_)
            {
                ProgressBar.value = (float) newValue / newLimit;
            }
        }
    }

    /// <summary>
    /// Same flow as the int overload, but for fixed-point values converted with ToFloat, so
    /// fractions are kept in the stored state. Its run condition does not include force_, so a
    /// forced call with unchanged values and an already drawn value does nothing. No loop sound is
    /// started here.
    /// </summary>
    public void UpdateValue(FixedPointNumber newValue, FixedPointNumber newLimit, bool force_=false)
    {
        if (newValue.ToFloat() != mTargetValue || newLimit.ToFloat() != mPreviousLimit ||
            mPreviousValue == -1)
        {
            if (force_)
            {
                mPreviousValue = newValue.ToFloat();
            }
            else
            {
                LeanTween.cancel(gameObject);
                LeanTween.value(gameObject, mPreviousValue, newValue.ToFloat(), mRollSpeed).setOnUpdate(UpdateTween)
                    .onComplete += FinishTween;
            }

            mTargetValue = newValue.ToFloat();
            mPreviousLimit = newLimit.ToFloat();

            if (ResourceValue != null)
                if (force_)
                {
                    ResourceValue.SetText(((int) mPreviousValue).ToString());
                    if (ResourceSubValue != null)
                        ResourceSubValue.SetText(RTSData.LocStringFormat("Max: {0}", (int) mPreviousLimit));
                    else
                        ResourceValue.SetText(_showMax
                            ? string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit)
                            : ((int) mPreviousValue).ToString());
                    if (_showMax)
                    {
                        if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                        {
                            ResourceValue.SetText(((int) mPreviousLimit).ToString());
                        }
                    }
                }

            if (ProgressBar != null)
                if (force_)
                {
                    var currentValue = newValue.ToFloat() / newLimit.ToFloat();
                    ProgressBar.value = currentValue;
                }
        }
    }

    /// <summary>
    /// Path for values with no cap. It runs on a changed target or before any target is set.
    /// mPreviousLimit is not touched, so the Max text uses whatever limit was stored last.
    /// </summary>
    public void UpdateValue(int newValue, bool force_=false)
    {
        if (newValue != mTargetValue || mTargetValue == -1)
        {
            if (force_)
            {
                mPreviousValue = newValue;
            }
            else
            {
                LeanTween.cancel(gameObject);
                LeanTween.value(gameObject, mPreviousValue, newValue, mRollSpeed).setOnUpdate(UpdateTween)
                    .onComplete += FinishTween;
            }

            mTargetValue = newValue;

            if (ResourceValue != null)
                if (force_)
                {
                    ResourceValue.SetText(newValue.ToString());
                    if (ResourceSubValue != null)
                        ResourceSubValue.SetText(RTSData.LocStringFormat("Max: {0}", mPreviousLimit));
                    else if (_showMax)
                        ResourceValue.SetText(string.Format("{0}/{1}", (int) mPreviousValue, (int) mPreviousLimit));
                    else
                    {
                        // Builds a TextMeshPro sprite tag from the lowercase enum name. For
                        // example, Gems gives <sprite name="gems">, so the sprite asset needs a
                        // sprite of that name.
                        string sprite = string.Empty;
                        if (UseSpriteAsset && ResourceValue.spriteAsset != null)
                        {
                            sprite = string.Format("<sprite name=\"{0}\">", ResourceType.ToString().ToLower());
                        }

                        // A zero value is drawn as a dash after any sprite tag.
                        if (ZeroAsDesh && (int) mPreviousValue == 0)
                        {
                            ResourceValue.SetText(sprite + "-");
                        }
                        else
                        {
                            ResourceValue.SetText(sprite + (int) mPreviousValue);
                        }
                    }


                    if (_showMax)
                    {
                        if (ResourceType == ResourceTypes.StolenGold || ResourceType == ResourceTypes.StolenWood)
                        {
                            ResourceValue.SetText(((int) mPreviousLimit).ToString());
                        }
                    }
                }
        }
    }

    /// <summary>
    /// Button handler. Gold, Wood and Food show a storage-full message when the amount is at or
    /// above the cap, and otherwise open the resources shop. Gems, Social, Boost and Glory open
    /// their own shop categories. Any other ResourceType throws ArgumentOutOfRangeException on
    /// click.
    /// </summary>
    public void OnClick()
    {
        switch (ResourceType)
        {
            case ResourceTypes.Gold:
                if (Anvil.BuilderSim.GetResourceAmount(RTSResource.gold) >=
                    Anvil.BuilderSim.GetResourceCap(RTSResource.gold))
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                        RTSData.LocString("storage_full"),
                        RTSData.LocString("increase_level_for_resource_space"), null, null);
                }
                else
                {
                    UIManager.Instance.GoToShop(ProtoShopCategory.ResourcesCategory.Proto as ProtoShopCategory);
                }

                break;
            case ResourceTypes.Wood:
                if (Anvil.BuilderSim.GetResourceAmount(RTSResource.wood) >=
                    Anvil.BuilderSim.GetResourceCap(RTSResource.wood))
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                        RTSData.LocString("storage_full"),
                        RTSData.LocString("increase_level_for_resource_space"),
                        null, null);
                }
                else
                {
                    UIManager.Instance.GoToShop(ProtoShopCategory.ResourcesCategory.Proto as ProtoShopCategory);
                }

                break;
            case ResourceTypes.Gems:
            {
                ProtoShopCategory item = ProtoShopCategory.GemsCategory.Proto as ProtoShopCategory;
                UIManager.Instance.GoToShop(item);
                break;
            }
            case ResourceTypes.Food:
                if (Anvil.BuilderSim.GetResourceAmount(RTSResource.food) >=
                    Anvil.BuilderSim.GetResourceCap(RTSResource.food))
                {
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                        RTSData.LocString("storage_full"),
                        RTSData.LocString("increase_level_for_resource_space"),
                        null, null);
                }
                else
                {
                    ProtoShopCategory item = ProtoShopCategory.ResourcesCategory.Proto as ProtoShopCategory;
                    UIManager.Instance.GoToShop(item);
                }

                break;
            case ResourceTypes.Social:
                UIManager.Instance.GoToShop(ProtoShopCategory.SocialCategory.Proto as ProtoShopCategory);
                break;
            case ResourceTypes.Boost:
                UIManager.Instance.GoToShop(ProtoShopCategory.BoostCategory.Proto as ProtoShopCategory);
                break;
            case ResourceTypes.Glory:
                UIManager.Instance.GoToShop(ProtoShopCategory.CardPacksCategory.Proto as ProtoShopCategory);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Slots are full when current slots reach the rank's base slots plus its purchasable slots.
    /// Then a message is shown; otherwise the social shop opens. Example: a rank with 5 base and 3
    /// purchasable slots is full at 8.
    /// </summary>
    public void OnClickConnections()
    {
        var rankData = RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp);
        if (Anvil.BuilderSim.ConnectionSlots >= rankData.ConnectionSlots + rankData.PurchasableConnectionSlots)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                RTSData.LocString("connections_full"),
                RTSData.LocString("increase_level_for_connection_slots"),
                null, null);
        }
        else
        {
            UIManager.Instance.GoToShop(ProtoShopCategory.SocialCategory.Proto as ProtoShopCategory);
        }
    }

    /// <summary>
    /// Emits a single particle from pulseParticles when one is assigned.
    /// </summary>
    public void Pulse(float duration=0.2f)
    {
        if (pulseParticles != null)
        {
            pulseParticles.Emit(1);
        }
    }
}
