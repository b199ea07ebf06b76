/*
 * Holds the per-unit battle state of RTSBattleObject: a target stack with flare and obstruction
 * bookkeeping, taunt handling, bit-flag properties, derived stats, and the spawn, per-tick update
 * and teardown entry points. The target stack is a list whose last element is the top. Entries are
 * popped into mCurrentTargetStackData, and mPrevObstructionData remembers which building an
 * obstruction was blocking. Spawn runs stat, ability and AI setup in a fixed order before deciding
 * whether the unit needs per-tick updates. Update then drives abilities, AI, orders, movement,
 * status effects, self-destruct and taunts each tick. Destroy detaches the unit from targets,
 * groups and the simulation.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;

namespace EVVONEX.PELMEVEL.RTS
{
  public sealed partial class RTSBattleObject : RTSSimObject
  {
    /// <summary>
    /// Removes the stack entry belonging to the given unit, matched by InstanceID. The loop stops
    /// at the first match, so if one unit had several entries only the lowest-index one is removed.
    /// Null units, an empty stack or a missing list leave the stack unchanged.
    /// </summary>
    private void ClearTargetFromStack(
      RTSBattleObject unitToRemove)
    {
      if (!this.HasTargetsInStack || unitToRemove == null || this.mTargetsStack == null)
        return;
      int instanceId = unitToRemove.InstanceID;
      for (int index = 0; index < this.mTargetsStack.Count; ++index)
      {
        RTSBattleObject.TargetStackData mTargetsStack = this.mTargetsStack[index];
        if (mTargetsStack.UnitId == instanceId)
        {
          mTargetsStack.Clear();
          this.RemoveTargetStackElement(index);
          break;
        }
      }
    }

    /// <summary>
    /// Clears every entry before emptying the list, so no entry keeps its data after the stack is
    /// dropped.
    /// </summary>
    private void ClearAllTargetsFromStack()
    {
      if (!this.HasTargetsInStack)
        return;
      foreach (RTSBattleObject.TargetStackData targetStackData in this.mTargetsStack)
        targetStackData.Clear();
      this.mTargetsStack.Clear();
    }

    private void ClearPreviousObstructionData()
    {
      this.mPrevObstructionData = RTSBattleObject.PreviousObstructionData.Invalid;
    }

    /// <summary>
    /// When isPopping is true the entry is removed without being cleared.
    /// SwitchCurrentTargetStackData relies on this: it copies the entry into the current target
    /// first and still needs its data. An out-of-range index only raises an assert and removes
    /// nothing.
    /// </summary>
    private void RemoveTargetStackElement(int stackIndex, bool isPopping = false)
    {
      if (stackIndex < 0 || stackIndex >= this.mTargetsStack.Count)
      {
        BFDebug.Assert("stackIndex OOB: #{0} in {1}", new object[2]
        {
          (object) stackIndex,
          (object) this
        });
      }
      else
      {
        if (!isPopping)
          this.mTargetsStack[stackIndex].Clear();
        this.mTargetsStack.RemoveAt(stackIndex);
      }
    }

    /// <summary>
    /// Keeps only entries whose ability is null or is the ability at nextAbilityIndex. With -1 no
    /// ability matches, so only null-ability entries survive.
    /// </summary>
    private void RemoveNonMatchingAbilitiesFromTargetStack(int nextAbilityIndex)
    {
      RTSAbility rtsAbility = nextAbilityIndex != -1 ? this.Abilities[nextAbilityIndex] : null;
      if (!this.HasTargetsInStack)
        return;
      // The index advances only when an entry is kept, because RemoveAt shifts later entries down.
      // For example, with a stack of [A, null, B] and next ability A, A and null are kept and B is
      // removed, leaving [A, null].
      int stackIndex = 0;
      while (stackIndex < this.mTargetsStack.Count)
      {
        RTSBattleObject.TargetStackData targetStackData = this.mTargetsStack[stackIndex];
        if (targetStackData.Ability == null || (object) targetStackData.Ability == (object) rtsAbility)
          ++stackIndex;
        else
          this.RemoveTargetStackElement(stackIndex);
      }
    }

    /// <summary>
    /// Resets the flare markers on the current target and on every stacked entry, leaving targets
    /// and order untouched.
    /// </summary>
    private void ClearFlareDataFromTargetStack()
    {
      if (!this.mCurrentTargetStackData.IsInvalid)
      {
        this.mCurrentTargetStackData.IsFlared = false;
        this.mCurrentTargetStackData.IsFlareObstruction = false;
      }
      if (!this.HasTargetsInStack)
        return;
      for (int index = 0; index < this.mTargetsStack.Count; ++index)
      {
        RTSBattleObject.TargetStackData mTargetsStack = this.mTargetsStack[index];
        if (mTargetsStack.IsFlared || mTargetsStack.IsFlareObstruction)
        {
          mTargetsStack.IsFlared = false;
          mTargetsStack.IsFlareObstruction = false;
          // Writes the updated entry back at its index so that the list holds the reset flags.
          this.mTargetsStack[index] = mTargetsStack;
        }
      }
    }

    /// <summary>
    /// Returns true when the top of the stack is the same building that the recorded obstruction
    /// was blocking. In that case the caller can go back to the recorded obstruction target instead
    /// of searching again.
    /// </summary>
    private bool ShouldUsePreviousObstructionTarget()
    {
      if (!this.HasTargetsInStack || this.mPrevObstructionData.IsInvalid)
        return false;
      RTSBattleObject.TargetStackData mTargetsStack = this.mTargetsStack[this.mTargetsStack.Count - 1];
      if (!mTargetsStack.IsBuilding || !mTargetsStack.IsEqual(ref this.mPrevObstructionData.ObstructedTargetData))
        return false;
      RTSBattleObject.TargetStackData origObstructionData = this.mPrevObstructionData.ObstructionData;
      // If the recorded obstruction's move order has already finished, the data is replaced with a
      // copy marked IsAlreadyInRange. Later use of the record then does not treat the unit as
      // still needing to reach it.
      if (origObstructionData.MoveOrder != null && origObstructionData.MoveOrder.IsFinished)
      {
        origObstructionData = origObstructionData.CopyForUsePreviousObstructionTarget();
        origObstructionData.IsAlreadyInRange = true;
        this.mPrevObstructionData.ObstructionData = origObstructionData;
      }
      return true;
    }

    /// <summary>
    /// Makes the stack entry at nextTargetStackIndex the current target and removes it from the
    /// stack. An index of -1 instead clears the current target and forgets any recorded
    /// obstruction.
    /// </summary>
    private void SwitchCurrentTargetStackData(int nextTargetStackIndex)
    {
      if (nextTargetStackIndex == -1)
      {
        this.mCurrentTargetStackData.Clear();
        this.mCurrentTargetStackData = RTSBattleObject.TargetStackData.Invalid;
        this.mPrevObstructionData = RTSBattleObject.PreviousObstructionData.Invalid;
      }
      else
      {
        this.mCurrentTargetStackData = this.mTargetsStack[nextTargetStackIndex];
        // An obstruction entry sits directly above the target it blocks. The entry below it is
        // therefore examined, and the pair is recorded only when that target is a building. This
        // is the pair that ShouldUsePreviousObstructionTarget later compares against.
        if (this.mCurrentTargetStackData.IsObstruction)
        {
          int index = nextTargetStackIndex - 1;
          if (index < 0)
          {
            BFDebug.Assert("obstructedStackIndex < 0: {0}", new object[2]
            {
              (object) this,
              (object) this.mCurrentTargetStackData
            });
          }
          else if (this.mTargetsStack[index].IsBuilding)
          {
            this.mPrevObstructionData.ObstructedTargetData = this.mTargetsStack[index];
            this.mPrevObstructionData.ObstructionData = this.mCurrentTargetStackData;
          }
        }
        // Pops without clearing, because mCurrentTargetStackData was just filled from this entry.
        this.RemoveTargetStackElement(nextTargetStackIndex, true);
      }
    }

    /// <summary>
    /// Peeks at the top entry, which is the last list element, and returns its index. It removes
    /// the entry as well when popFromStack is set. On an empty stack it returns -1 and data is
    /// Invalid.
    /// </summary>
    private int GetNextTargetFromStack(
      out RTSBattleObject.TargetStackData data,
      bool popFromStack = false)
    {
      data = RTSBattleObject.TargetStackData.Invalid;
      if (!this.HasTargetsInStack)
        return -1;
      int index = this.mTargetsStack.Count - 1;
      data = this.mTargetsStack[index];
      if (popFromStack)
        this.RemoveTargetStackElement(index);
      return index;
    }

    /// <summary>
    /// Checks that the stack is shaped the way flare handling expects: a flared entry, optionally
    /// followed directly by its flare obstruction. flaredIndex ends as the last flared entry. After
    /// the first flared entry, the first following non-flared entry must be a flare obstruction, or
    /// an assert is raised.
    /// </summary>
    private bool TargetStackHandlesFlare(
      bool inspectCurrentTargetAsFlareObstruction = false)
    {
      if (!this.HasTargetsInStack)
        return false;
      int flaredIndex = -1;
      int flareObstructionIndex = -1;
      // The current target was already popped, so it is treated as sitting at position Count, just
      // above the stack's top. With stack [X, F] where F is flared and the current target is a
      // flare obstruction, the result is 2 == 1 + 1, which is true. With stack [F, Y] the result
      // is 2 != 0 + 1, which is false.
      if (inspectCurrentTargetAsFlareObstruction && this.mCurrentTargetStackData.IsFlareObstruction)
        flareObstructionIndex = this.mTargetsStack.Count;
      for (int index = 0; index < this.mTargetsStack.Count; ++index)
      {
        RTSBattleObject.TargetStackData mTargetsStack = this.mTargetsStack[index];
        if (mTargetsStack.IsFlared)
          flaredIndex = index;
        else if (flaredIndex != -1 && flareObstructionIndex == -1)
        {
          if (mTargetsStack.IsFlareObstruction)
            flareObstructionIndex = index;
          else
            BFDebug.Assert("{0} has a target after the flared target which is not an obstruction", new object[1]
            {
              (object) this
            });
        }
      }
      if (flaredIndex < 0)
        return false;
      // With no obstruction found, a flared entry alone counts as handled. With an obstruction
      // found, it must sit immediately above the flared entry.
      if (flareObstructionIndex != -1)
        return flareObstructionIndex == flaredIndex + 1;
      return true;
    }

    /// <summary>
    /// Makes this unit the victim of target's taunt for the given duration. Healers, units already
    /// taunted, units with min-range abilities and taunt-immune units are skipped. Because an
    /// existing TauntTarget blocks re-entry, repeated calls while the taunt is active do nothing.
    /// </summary>
    private void MaybeApplyTaunt(RTSBattleObject target, TimeSpan duration)
    {
      if (this.AIType == UnitAIType.Healer || this.TauntTarget != null || (this.HasMinRangeAbilities || this.ImmuneToTaunt))
        return;
      RTSBattleSimExtensions.UxEventUnitRespondingToTaunt(this.mSimulation, this);
      // A unit busy with some other target is sent back toward idle and has its AI orders cleared,
      // so that its next target choice can honor the taunt.
      if (this.Target != null && (object) this.Target != (object) target && (object) this.TauntTarget != (object) target)
      {
        RTSBattleObject.AIStateType aiState = this.AIState;
        if (aiState != RTSBattleObject.AIStateType.Idle && aiState != RTSBattleObject.AIStateType.MovingToIdle)
          this.AIState = RTSBattleObject.AIStateType.MovingToIdle;
        this.ClearAIOrders(false);
      }
      this.TauntTarget = target;
      this.mTauntVictimExpire = this.mSimulation.GameTimerCreate(duration);
    }

    /// <summary>
    /// Runs two independent timers each tick. mTauntVictimExpire ends this unit's own taunted
    /// state. TauntTimer covers this unit's active taunt of others and, while it runs, re-applies
    /// the taunt to enemies in range.
    /// </summary>
    public void UpdateTaunt()
    {
      if (this.mTauntVictimExpire != RTSSimulation.cInvalidGameTime && this.mTauntVictimExpire.GameTimerHasFinished(this.mSimulation))
      {
        this.mTauntVictimExpire = RTSSimulation.cInvalidGameTime;
        this.TauntTarget = null;
      }
      if (!(this.TauntTimer != RTSSimulation.cInvalidGameTime))
        return;
      // When the emitting taunt ends, the timer is invalidated before the UX event is sent, so the
      // later branches do not run again on subsequent ticks.
      if (this.mSimulation == null || this.TauntTimer.GameTimerHasFinished(this.mSimulation))
      {
        this.TauntTimer = RTSSimulation.cInvalidGameTime;
        RTSBattleSimExtensions.UxEventUnitTaunt(this.mSimulation, this, false, this.TauntProtoAbility.UxId);
      }
      else
      {
        // The query and its result list are created once and reused. Each tick only the center
        // moves to the current Position and old results are cleared, which avoids allocating per
        // tick.
        if (this.mTauntQuery == null)
        {
          this.mTauntQuery = new SimObjectQuery(this.Position, this.TauntRadius, true);
          this.mTauntQuery.TeamToRelate = this.Team;
          this.mTauntQuery.SelfObject = this;
          this.mTauntQuery.ToggleRelation(RelationType.Enemy, true);
        }
        this.mTauntQuery.PointRadiusCenter = this.Position;
        if (this.mTauntQueryResults == null)
          this.mTauntQueryResults = new System.Collections.Generic.List<int>();
        else
          this.mTauntQueryResults.Clear();
        // Zero or fewer hits means no enemies are in range this tick, so nothing is taunted.
        if (this.mSimulation.Grid.GetObjectsInCells(this.mTauntQuery, this.mTauntQueryResults, (System.Collections.Generic.List<int>) null) <= 0)
          return;
        using (System.Collections.Generic.List<int>.Enumerator enumerator = this.mTauntQueryResults.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            RTSBattleObject unitByInstanceId = this.mSimulation.InstanceTable.GetUnitByInstanceID(enumerator.Current);
            // Dead units and stale instance IDs are skipped. MaybeApplyTaunt ignores units that
            // are already taunted, so a victim is taunted once until its own expiry clears
            // TauntTarget.
            if (unitByInstanceId != null && !unitByInstanceId.IsDead)
              unitByInstanceId.MaybeApplyTaunt(this, this.TauntVictimDuration);
          }
        }
      }
    }

    /// <summary>
    /// The boolean properties below each map to one bit index in mFlags. The properties here use
    /// indices 0 through 37, each index once, so a new flag needs an unused index.
    /// </summary>
    public bool IgnoreCurrentFlaredTarget
    {
      get
      {
        return this.mFlags[22];
      }
      set
      {
        this.mFlags[22] = value;
      }
    }

    public bool CurrentFlareTargetTested
    {
      get
      {
        return this.mFlags[23];
      }
      set
      {
        this.mFlags[23] = value;
      }
    }

    public bool RecordNextPathfind
    {
      get
      {
        return this.mFlags[35];
      }
      set
      {
        this.mFlags[35] = value;
      }
    }

    public bool IsWallOpen
    {
      get
      {
        return this.mFlags[37];
      }
      set
      {
        this.mFlags[37] = value;
      }
    }

    public bool IsOnLightning
    {
      get
      {
        return this.mFlags[34];
      }
      set
      {
        this.mFlags[34] = value;
      }
    }

    public bool ImmuneToKnockback
    {
      get
      {
        return this.mFlags[32];
      }
      set
      {
        this.mFlags[32] = value;
      }
    }

    public bool StartingArmorDepleted
    {
      get
      {
        return this.mFlags[36];
      }
      set
      {
        this.mFlags[36] = value;
      }
    }

    public bool ImmuneToStun
    {
      get
      {
        return this.mFlags[31];
      }
      set
      {
        this.mFlags[31] = value;
      }
    }

    public bool ImmuneToTaunt
    {
      get
      {
        return this.mFlags[30];
      }
      set
      {
        this.mFlags[30] = value;
      }
    }

    public bool NextAttackCrit
    {
      get
      {
        return this.mFlags[28];
      }
      set
      {
        this.mFlags[28] = value;
      }
    }

    public bool NextAttackCharge
    {
      get
      {
        return this.mFlags[29];
      }
      set
      {
        this.mFlags[29] = value;
      }
    }

    /// <summary>
    /// The private setter means only this class decides whether the unit is ticked. It is set
    /// during OnSpawn from WillRequireUpdates.
    /// </summary>
    public bool NeedsUpdates
    {
      get
      {
        return this.mFlags[0];
      }
      private set
      {
        this.mFlags[0] = value;
      }
    }

    public bool IsForBuilderInspectionOnly
    {
      get
      {
        return this.mFlags[1];
      }
      set
      {
        this.mFlags[1] = value;
      }
    }

    public bool ContributesToVictoryPercent
    {
      get
      {
        return this.mFlags[2];
      }
      private set
      {
        this.mFlags[2] = value;
      }
    }

    public bool IsDead
    {
      get
      {
        return this.mFlags[3];
      }
      set
      {
        this.mFlags[3] = value;
      }
    }

    public bool IsDeadBySelfDestruction
    {
      get
      {
        return this.mFlags[4];
      }
      set
      {
        this.mFlags[4] = value;
      }
    }

    private bool MovedDirectly
    {
      get
      {
        return this.mFlags[5];
      }
      set
      {
        this.mFlags[5] = value;
      }
    }

    public bool IsRangedAttacker
    {
      get
      {
        return this.mFlags[6];
      }
      private set
      {
        this.mFlags[6] = value;
      }
    }

    public bool HasMinRangeAbilities
    {
      get
      {
        return this.mFlags[7];
      }
      private set
      {
        this.mFlags[7] = value;
      }
    }

    public bool UseReservedDestinations
    {
      get
      {
        return this.mFlags[8];
      }
      set
      {
        // A unit holding a reserved destination cannot switch reservations off. That attempt only
        // raises an assert and the flag stays set, while turning it on is always stored.
        if (!value && this.HasReservedDestination)
        {
          BFDebug.Assert("Trying to set UseReservedDestinations on {0} when it HasReservedDestination", new object[1]
          {
            (object) this
          });
        }
        else
          this.mFlags[8] = value;
      }
    }

    private bool HasReservedDestination
    {
      get
      {
        return this.mFlags[9];
      }
      set
      {
        this.mFlags[9] = value;
      }
    }

    public bool AttackingWithAbility
    {
      get
      {
        return this.mFlags[10];
      }
      private set
      {
        this.mFlags[10] = value;
      }
    }

    public bool IsAttackingObstruction
    {
      get
      {
        return this.mFlags[11];
      }
      private set
      {
        this.mFlags[11] = value;
      }
    }

    public bool IsThrowVictim
    {
      get
      {
        return this.mFlags[12];
      }
      set
      {
        this.mFlags[12] = value;
      }
    }

    public bool IsElemental
    {
      get
      {
        return this.mFlags[13];
      }
      set
      {
        this.mFlags[13] = value;
      }
    }

    public bool IsFinisherVictim
    {
      get
      {
        return this.mFlags[14];
      }
      set
      {
        this.mFlags[14] = value;
      }
    }

    public bool IsCharmed
    {
      get
      {
        return this.mFlags[15];
      }
      set
      {
        this.mFlags[15] = value;
      }
    }

    public bool IsBrieflyInvisible
    {
      get
      {
        return this.mFlags[16];
      }
      set
      {
        this.mFlags[16] = value;
      }
    }

    public bool IsChargingTarget
    {
      get
      {
        return this.mFlags[17];
      }
      private set
      {
        this.mFlags[17] = value;
      }
    }

    public bool CanBeShattered
    {
      get
      {
        return this.mFlags[18];
      }
      private set
      {
        this.mFlags[18] = value;
      }
    }

    public bool IsFrozen
    {
      get
      {
        return this.mFlags[33];
      }
      set
      {
        this.mFlags[33] = value;
      }
    }

    public bool IsStunIndefinite
    {
      get
      {
        return this.mFlags[19];
      }
      private set
      {
        this.mFlags[19] = value;
      }
    }

    public bool IsDistractingUnits
    {
      get
      {
        return this.mFlags[20];
      }
      private set
      {
        this.mFlags[20] = value;
      }
    }

    public bool IsDistracted
    {
      get
      {
        return this.mFlags[21];
      }
      private set
      {
        this.mFlags[21] = value;
      }
    }

    public bool CannotTakeDamage
    {
      get
      {
        return this.mFlags[24];
      }
      set
      {
        // An assignment that does not change the value returns early and leaves the flag
        // untouched.
        if (value == this.CannotTakeDamage)
          return;
        this.mFlags[24] = value;
      }
    }

    public bool CannotTakeDamageFtueHack
    {
      get
      {
        return this.mFlags[25];
      }
      private set
      {
        this.mFlags[25] = value;
      }
    }

    public bool CannotBeHealed
    {
      get
      {
        return this.mFlags[26];
      }
      set
      {
        // As with CannotTakeDamage, an unchanged value returns early without writing the bit.
        if (value == this.CannotBeHealed)
          return;
        this.mFlags[26] = value;
      }
    }

    public bool IsProtectedFromSpells
    {
      get
      {
        return this.mFlags[27];
      }
      private set
      {
        this.mFlags[27] = value;
      }
    }

    /// <summary>
    /// Derived from the prototype: the object is a building exactly when it has a ProtoBuilding.
    /// </summary>
    public bool IsBuilding
    {
      get
      {
        return this.ProtoBuilding != null;
      }
    }

    /// <summary>
    /// Without a builder object the unit is never considered under construction.
    /// </summary>
    public bool IsUnderConstruction
    {
      get
      {
        if (this.BuilderObject != null)
          return this.BuilderObject.IsUnderConstruction;
        return false;
      }
    }

    public TeamCardCachedValues CachedValues { get; private set; }

    public UnitStatModifiers StatModifiers { get; private set; }

    public RTSBaseEffect StunSourceEffect { get; private set; }

    public EVVONEX.PELMEVEL.RTS.ProtoData.ProtoAbility StunSourceAbility { get; private set; }

    public int StunAttackerId { get; private set; }

    /// <summary>
    /// Stunned means the stun end timer holds a valid game time. The timer is compared against the
    /// simulation clock elsewhere.
    /// </summary>
    public bool IsStunned
    {
      get
      {
        return this.mStunnedEndTime.GameTimerIsValid();
      }
    }

    public ProtoId UxOverrideId { get; set; }

    internal TimeSpan SpawnFinishTime
    {
      get
      {
        return this.mSpawnFinishTime;
      }
    }

    /// <summary>
    /// Timer callback for SetOnLightning. It is static and receives the object through the args,
    /// then clears the flag and the stored timer handle. The UX event is skipped when the object no
    /// longer has a simulation, as happens after Destroy.
    /// </summary>
    private static void ClearLightningFlag(RTSBattleObject.ClearLightningArgs args)
    {
      if (args.Obj == null)
        return;
      args.Obj.IsOnLightning = false;
      args.Obj.mClearLightningFlagTimer = null;
      if (args.Obj.mSimulation == null)
        return;
      RTSBattleSimExtensions.UxEventOnLightning(args.Obj.mSimulation, args.Obj, false);
    }

    /// <summary>
    /// Starts or restarts the lightning state for duration. Any pending clear timer is removed
    /// first, so a second hit extends the effect instead of the older timer clearing it early.
    /// </summary>
    public void SetOnLightning(TimeSpan duration)
    {
      RTSBattleObject.ClearLightningArgs obj = new RTSBattleObject.ClearLightningArgs();
      obj.Obj = this;
      this.IsOnLightning = true;
      if (this.mClearLightningFlagTimer != null)
        this.mSimulation.TimerManager.RemoveTimer(this.mClearLightningFlagTimer);
      this.mClearLightningFlagTimer = this.mSimulation.TimerManager.DelayedCallback<RTSBattleObject.ClearLightningArgs>(duration, new System.Action<RTSBattleObject.ClearLightningArgs>(RTSBattleObject.ClearLightningFlag), obj);
      RTSBattleSimExtensions.UxEventOnLightning(this.mSimulation, this, true);
    }

    /// <summary>
    /// Scans the active damage-over-time effects and returns true on the first fire entry. No
    /// recorded effects, or a null map after Destroy, gives false.
    /// </summary>
    public bool IsOnFire
    {
      get
      {
        if (this.mDOTs != null)
        {
          foreach (System.Collections.Generic.KeyValuePair<RTSBaseEffect, RTSBattleObject.DamageOverTimeData> dot in this.mDOTs)
          {
            if (dot.Value.DotType == DamageOverTimeType.Fire)
              return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Same scan as IsOnFire, but looking for a poison damage-over-time effect.
    /// </summary>
    public bool IsPoisoned
    {
      get
      {
        if (this.mDOTs != null)
        {
          foreach (System.Collections.Generic.KeyValuePair<RTSBaseEffect, RTSBattleObject.DamageOverTimeData> dot in this.mDOTs)
          {
            if (dot.Value.DotType == DamageOverTimeType.Poison)
              return true;
          }
        }
        return false;
      }
    }

    public TimeSpan SelfDestructTime
    {
      get
      {
        return this.mSelfDestructTime;
      }
    }

    /// <summary>
    /// True while a self-destruct time is scheduled. Update invalidates the time once the unit has
    /// been killed.
    /// </summary>
    public bool IsSelfDestructing
    {
      get
      {
        return this.mSelfDestructTime.GameTimerIsValid();
      }
    }

    /// <summary>
    /// True only after self-destruct completed: Update sets IsDeadBySelfDestruction and then
    /// invalidates the timer. While the timer is still pending this returns false even if the flag
    /// is set.
    /// </summary>
    public bool DidSelfDestruct
    {
      get
      {
        if (this.mSelfDestructTime.GameTimerIsInvalid())
          return this.IsDeadBySelfDestruction;
        return false;
      }
    }

    public FixedPointNumber Hitpoints
    {
      get
      {
        return this.mHitpoints;
      }
    }

    /// <summary>
    /// Current hit points as a share of MaxHP. For example, 50 of 200 gives 0.25, and the result
    /// can exceed 1 until LimitHPByMaxHP is called.
    /// </summary>
    public FixedPointNumber HitpointsFraction
    {
      get
      {
        return this.mHitpoints / this.MaxHP;
      }
    }

    public RTSUnitGroup AssignedUnitGroup { get; private set; }

    public int PositionInUnitGroup { get; private set; }

    public TimeSpan LastAttackedTime { get; private set; }

    public int LastAttackerSimId { get; private set; }

    public System.Collections.Generic.List<RTSAbility> Abilities { get; private set; }

    /// <summary>
    /// True if the unit has any active or passive ability bit set.
    /// </summary>
    public bool HasAbilities
    {
      get
      {
        if (this.mNonPassiveAbilities.Cardinality == 0)
          return this.mPassiveAbilities.Cardinality != 0;
        return true;
      }
    }

    public int NonPassiveAbilitiesCount
    {
      get
      {
        return this.mNonPassiveAbilities.Cardinality;
      }
    }

    /// <summary>
    /// The bit set's length, not its count of set bits, bounds how many ability slots can exist.
    /// </summary>
    private int MaxSupportedAbilities
    {
      get
      {
        return this.mNonPassiveAbilities.Length;
      }
    }

    /// <summary>
    /// A missing queue counts as having no ready abilities.
    /// </summary>
    private bool HasReadyAbilities
    {
      get
      {
        if (this.mReadyAbilityQueue != null)
          return this.mReadyAbilityQueue.Count > 0;
        return false;
      }
    }

    /// <summary>
    /// Dead units report no current ability even if an ability index is still recorded.
    /// </summary>
    public RTSAbility CurrentAbility
    {
      get
      {
        if (this.CurrentAbilityUsage.AbilityIndex != -1 && !this.IsDead)
          return this.Abilities[this.CurrentAbilityUsage.AbilityIndex];
        return null;
      }
    }

    /// <summary>
    /// Falls back in order: the ability in use, then the desired ability, then the lowest
    /// non-passive ability index. The bit search starts from -1 so that index 0 is included. The
    /// result is -1 when there is none.
    /// </summary>
    public int CurrentAbilityUsageOrFirstNonPassiveAbilityIndex
    {
      get
      {
        if (this.CurrentAbilityUsage.AbilityIndex != -1)
          return this.CurrentAbilityUsage.AbilityIndex;
        if (this.CurrentAbilityUsage.DesiredAbilityIndex != -1)
          return this.CurrentAbilityUsage.DesiredAbilityIndex;
        if (this.NonPassiveAbilitiesCount == 0)
          return -1;
        return this.mNonPassiveAbilities.NextSetBitIndex(-1);
      }
    }

    public RTSAbility CurrentAbilityUsageOrFirstNonPassiveAbility
    {
      get
      {
        int andFirstNonPassive = this.CurrentAbilityUsageOrFirstNonPassiveAbilityIndex;
        if (andFirstNonPassive == -1)
          return null;
        return this.Abilities[andFirstNonPassive];
      }
    }

    public RTSAbility FirstNonPassiveAbility
    {
      get
      {
        if (this.NonPassiveAbilitiesCount == 0)
          return null;
        int index = this.mNonPassiveAbilities.NextSetBitIndex(-1);
        return this.Abilities[index];
      }
    }

    /// <summary>
    /// True while the recorded completion time is still in the future, compared against the
    /// simulation's current game time.
    /// </summary>
    public bool IsUsingAbility
    {
      get
      {
        return this.mAbilityCompletionTime > this.mSimulation.CurrentGameTime;
      }
    }

    public FixedPointNumber GoldForAttack { get; set; }

    public FixedPointNumber WoodForAttack { get; set; }

    public UnitOrder CurrentOrder
    {
      get
      {
        return this.mCurrentOrder;
      }
    }

    /// <summary>
    /// Takes the first available source: live stat modifiers, then cached team values, then the
    /// card's base MaxHP. The value therefore changes once StatModifiers is set during spawn.
    /// </summary>
    public FixedPointNumber MaxHP
    {
      get
      {
        if (this.StatModifiers != null)
          return this.StatModifiers.GetCurrentValue(UnitStatType.Hitpoints);
        if (this.CachedValues != null)
          return this.CachedValues.UnitValues.MaxHP;
        return this.RuntimeCardReference.MaxHP;
      }
    }

    public FixedPointNumber ManaReward
    {
      get
      {
        return this.StatModifiers.GetCurrentValue(UnitStatType.ManaReward);
      }
    }

    public FixedPointNumber Damage
    {
      get
      {
        return this.CurrentWorkOutput.Output;
      }
    }

    public FixedPointNumber ApplyElementChance
    {
      get
      {
        return this.StatModifiers.GetCurrentValue(UnitStatType.ApplyElementChance);
      }
    }

    public FixedPointNumber SpeedModifier
    {
      get
      {
        FixedPointNumber one = FixedPointNumber.One;
        if (this.StatModifiers != null)
          one = this.StatModifiers.GetCurrentValue(UnitStatType.SpeedMod);
        return one;
      }
    }

    /// <summary>
    /// Reciprocal of the speed modifier, so 0.5 gives 2. A zero modifier returns 1 instead of
    /// dividing by zero.
    /// </summary>
    public FixedPointNumber SpeedModifierScalar
    {
      get
      {
        if (this.SpeedModifier.IsZero)
          return FixedPointNumber.One;
        return FixedPointNumber.One / this.SpeedModifier;
      }
    }

    /// <summary>
    /// Output scales the work rate by 1, plus the charge bonus while charging, plus any team-wide
    /// work-output bonus. For example, a charge bonus of 0.5 and a global bonus of 0.1 give a
    /// modifier of 1.6. Without cached values the card's default output is used.
    /// </summary>
    public WorkRateOutput CurrentWorkOutput
    {
      get
      {
        if (this.CachedValues != null)
        {
          FixedPointNumber outputModifier = FixedPointNumber.One;
          if (this.IsChargingTarget)
            outputModifier += this.CachedValues.UnitValues.ChargeBonus.WorkOutputModifier;
          return this.CachedValues.UnitValues.WorkRate.GetOutput(outputModifier + UtilityExtensions.GetActiveModifier(UnitTeamGlobalBonusType.WorkOutput, this.mSimulation, this.ProtoUnit.TagsData, this.Team));
        }
        return this.RuntimeCardReference.WorkRate.DefaultOutput;
      }
    }

    /// <summary>
    /// Assigning the target keeps both sides' bookkeeping consistent. The old target drops this
    /// unit as a targeter, and the new target adds it. Walls also notify the simulation on each
    /// change.
    /// </summary>
    public RTSBattleObject Target
    {
      get
      {
        return this.mTarget;
      }
      private set
      {
        if (this.mTarget != null)
        {
          this.mTarget.RemoveTargeter(this);
          if (this.mTarget.IsWall)
            this.mSimulation.OnWallUnTargeted(this.mTarget, this);
        }
        this.mTarget = value;
        // These two flags are reset on every assignment, including null, because they describe the
        // previous target only.
        this.IgnoreFlareChecksUntilAfterCurrentTarget = false;
        this.IsAttackingObstruction = false;
        if (this.mTarget == null)
          return;
        this.mTarget.AddTargeter(this);
        if (!this.mTarget.IsWall)
          return;
        this.mSimulation.OnWallTargeted(this.mTarget, this);
      }
    }

    /// <summary>
    /// Base speed comes from cached unit values when present, otherwise from the base class. It is
    /// then multiplied by the speed modifier plus any charge bonus. For example, speed 2 with
    /// modifier 1 and charge bonus 0.5 gives 3.
    /// </summary>
    public override FixedPointNumber MoveSpeed
    {
      get
      {
        FixedPointNumber fixedPointNumber = FixedPointNumber.Zero;
        if (this.CachedValues != null && this.CachedValues.UnitValues != null)
          fixedPointNumber = this.CachedValues.UnitValues.MoveSpeed;
        else
          fixedPointNumber = base.MoveSpeed;
        FixedPointNumber speedModifier = this.SpeedModifier;
        if (this.IsChargingTarget)
          speedModifier += this.CachedValues.UnitValues.ChargeBonus.SpeedModifier;
        return fixedPointNumber * speedModifier;
      }
    }

    /// <summary>
    /// Recomputes the prototype-derived ranged flag and ability usage state whenever the prototype
    /// changes.
    /// </summary>
    protected override void OnProtoChanged()
    {
      base.OnProtoChanged();
      this.IsRangedAttacker = this.UnitBehavior != null && this.UnitBehavior.IsRangedAttacker;
      this.InitializeCurrentAbilityUsage();
    }

    internal void SetCachedValues(TeamCardCachedValues values)
    {
      this.CachedValues = values;
    }

    /// <summary>
    /// Clamps hit points down to MaxHP only, for example after a max-HP reduction. Lower values are
    /// left alone.
    /// </summary>
    public void LimitHPByMaxHP()
    {
      if (!(this.mHitpoints > this.MaxHP))
        return;
      this.mHitpoints = this.MaxHP;
    }

    public void MaxOutHP()
    {
      this.mHitpoints = this.MaxHP;
    }

    /// <summary>
    /// Buildings get a rectangle, units with a zero footprint a point, and other units a circle.
    /// The action shape is a separate shape only when its footprint differs. For example, footprint
    /// (2,2) and action footprint (3,3) give a displacement of (1,1). Otherwise both properties
    /// refer to the same shape.
    /// </summary>
    protected override void InitailizeObstruction()
    {
      ShapeKind kind;
      FVector2 shapeFootprint = new FVector2();
      FVector2 actionShapeFootprint = new FVector2();
      if (this.ProtoBuilding != null)
      {
        kind = ShapeKind.Rectangle;
        shapeFootprint = this.ProtoBuilding.Footprint.ToFVector2();
        actionShapeFootprint = this.ProtoBuilding.ActionFootprint.ToFVector2();
      }
      else if (this.ProtoUnit.Footprint.IsZero)
      {
        kind = ShapeKind.Point;
      }
      else
      {
        kind = ShapeKind.Circle;
        shapeFootprint = this.ProtoUnit.Footprint.ToFVector2();
        actionShapeFootprint = this.ProtoUnit.ActionFootprint.ToFVector2();
      }
      this.Obstruction = Shape.FromGridPositionAndFootprint(kind, this.Position, shapeFootprint);
      if (actionShapeFootprint != shapeFootprint)
      {
        FVector2 displacement = actionShapeFootprint - shapeFootprint;
        this.ActionObstruction = Shape.FromGridPositionAndFootprint(kind, this.Position, actionShapeFootprint, displacement);
      }
      else
        this.ActionObstruction = this.Obstruction;
    }

    /// <summary>
    /// Register returns this unit's slot in the group, which is kept as PositionInUnitGroup.
    /// RemoveFromUnitGroup resets the slot to -1.
    /// </summary>
    public void AssignToUnitGroup(RTSUnitGroup unitGroup)
    {
      this.AssignedUnitGroup = unitGroup;
      this.PositionInUnitGroup = unitGroup.Register(this);
    }

    public void RemoveFromUnitGroup()
    {
      if (this.AssignedUnitGroup == null)
        return;
      this.AssignedUnitGroup.Unregister(this);
      this.AssignedUnitGroup = null;
      this.PositionInUnitGroup = -1;
    }

    /// <summary>
    /// Resets the last-attack clock to battle start so that pre-battle time does not count toward
    /// attack timing.
    /// </summary>
    public void OnBattleStarted()
    {
      this.mLastAttackTime = this.mSimulation.CurrentGameTime;
    }

    public override void OnPreSpawn(RTSSimulation sim)
    {
      base.OnPreSpawn(sim);
      if (this.CachedValues == null)
        return;
      this.CachedValues.HandleOnPreSpawn(this);
    }

    /// <summary>
    /// A unit needs per-tick updates if it has AI, any abilities, or a spawner that asks for
    /// updates.
    /// </summary>
    private bool WillRequireUpdates
    {
      get
      {
        if (this.AIType != UnitAIType.None)
          return true;
        System.Collections.Generic.List<RTSAbility> abilities = this.Abilities;
        if (abilities != null && abilities.Count > 0)
          return true;
        if (this.HasUnitSpawner)
          return this.UnitSpawner.RequiresUpdates;
        return false;
      }
    }

    /// <summary>
    /// Order matters here. Stat modifiers are set up before base spawn, and NeedsUpdates is
    /// computed after ability and AI setup because WillRequireUpdates reads Abilities and AIType.
    /// All the per-unit clocks start at the current game time, and spawning finishes after the
    /// prototype's summon time.
    /// </summary>
    public override void OnSpawn(RTSSimulation sim)
    {
      this.InitializeStatModifiers();
      base.OnSpawn(sim);
      this.InitializeAbilities();
      this.OnTeamChanged();
      this.mNextPassiveAbilityEffectTime = this.mSimulation.CurrentGameTime;
      this.mLastAttackTime = this.mSimulation.CurrentGameTime;
      this.mLastDamageOverTimeUpdate = this.mSimulation.CurrentGameTime;
      this.mSpawnFinishTime = this.mSimulation.GameTimerCreate(this.ProtoUnit.SummonTime);
      this.InitializeAI();
      // Decorations and expansion blockers keep whatever NeedsUpdates value they already had.
      if (!this.IsDecoration && !this.IsExpansionBlocker)
        this.NeedsUpdates = this.WillRequireUpdates;
      // Reserved destinations apply to mobile units only. Buildings keep the current setting.
      if (!this.IsBuilding)
        this.UseReservedDestinations = this.mSimulation.Grid.Pather.ReservedDestinations.ShouldUseReservedDestinations(this);
      this.ContributesToVictoryPercent = RTSBattleSim.ContributesToVictoryPercent(this);
      if (this.CachedValues == null)
        return;
      this.CachedValues.HandleOnSpawn(this);
    }

    public void OnSpawnAfterAllBuildingsArePlaced()
    {
      this.ScheduleAbilitiesForOnSpawn();
    }

    public void OnPostInitializeDefenderUnits()
    {
      this.OnPostInitializeSetupUnitSpawner();
    }

    /// <summary>
    /// Copies placement, rotation, gatehouse corners and card data from the builder-side building,
    /// and keeps a reference to it for construction queries.
    /// </summary>
    public void InitializeFromBuilderState(RTSBuilderObject building)
    {
      this.BuilderObject = building;
      this.SetRotation(building.Rotation);
      this.Position = building.Position;
      this.GatehouseCorners = building.GatehouseCorners;
      this.SetRuntimeCardData(building.RuntimeCardReference);
    }

    public RuntimeCardReference SocketedDefenseCardReference
    {
      get
      {
        return RTSBattleSim.GetSocketedDefenseCard(this.RuntimeCardReference);
      }
    }

    /// <summary>
    /// Same socketed card as SocketedDefenseCardReference, but reported only when the card defines
    /// a unit for its star level. Otherwise it returns Null.
    /// </summary>
    public RuntimeCardReference SocketedUnitCardReference
    {
      get
      {
        RuntimeCardReference socketedDefenseCard = RTSBattleSim.GetSocketedDefenseCard(this.RuntimeCardReference);
        if (socketedDefenseCard.IsNull)
          return RuntimeCardReference.Null;
        if (socketedDefenseCard.CardProto.TryGetUnitForLevel(socketedDefenseCard.Stars) == null)
          return RuntimeCardReference.Null;
        return socketedDefenseCard;
      }
    }

    public RuntimeCardReference SocketedSpellCardReference
    {
      get
      {
        return RTSBattleSim.GetSocketedSpellCard(this.RuntimeCardReference);
      }
    }

    /// <summary>
    /// Only builder-backed objects have sockets. A socketed unit card adds its unit to the defender
    /// army and registers this object for death events before configuring the spawner. A socketed
    /// spell card sets the tower's dynamic spell at the card's star level.
    /// </summary>
    public void SetupDefenseSockets(RTSBattleSim sim)
    {
      if (this.BuilderObject == null)
        return;
      RuntimeCardReference socketedUnitCardReference = this.SocketedUnitCardReference;
      RuntimeCardReference socketedSpellCardReference = this.SocketedSpellCardReference;
      if (socketedUnitCardReference.IsNotNull)
      {
        sim.AddUnitToDefenderArmy(socketedUnitCardReference);
        sim.RegisterSpawnComponentOwnersListeningForDeathEvents(this);
        this.InitializeSpawnerParameters(socketedUnitCardReference);
      }
      if (!socketedSpellCardReference.IsNotNull)
        return;
      this.TowerSetDynamicSpell(new RuntimeSpellReference(socketedSpellCardReference.CardProto.TryGetSpellForLevel(socketedSpellCardReference.Stars), socketedSpellCardReference.Stars));
    }

    public void OnUnitSpawnedInSim(RTSBattleObject otherUnit)
    {
      this.TargetingHandleSpawnedUnit(otherUnit);
    }

    /// <summary>
    /// Tears down links in an order that still has the simulation available. The Target setter may
    /// call into mSimulation for walls, so mSimulation is nulled near the end, after the orders and
    /// target are cleared.
    /// </summary>
    public void Destroy()
    {
      this.RemoveFromIdleUnitState();
      this.RemoveFromUnitGroup();
      this.ClearCurrentOrder();
      this.DisposeAbilities();
      this.Target = null;
      this.ClearAIState();
      this.mTargeterUnitListIndices = null;
      this.mDOTs = (System.Collections.Generic.Dictionary<RTSBaseEffect, RTSBattleObject.DamageOverTimeData>) null;
      this.CachedValues = null;
      this.mSimulation = null;
      this.StunSourceEffect = null;
      this.BuilderObject = null;
    }

    internal void OnTeamChanged()
    {
      this.CanAttackWalls = this.ProtoUnit.CanAttackWalls(this.Team);
      if (this.TargetsFinder == null)
        return;
      this.TargetsFinder.ChangeContext(this);
    }

    /// <summary>
    /// One simulation tick. Decorations and dead units are skipped entirely. Abilities and AI run
    /// before orders and movement, so that decisions made this tick are acted on in the same tick.
    /// </summary>
    public void Update()
    {
      if (this.IsDecoration || this.IsDead)
        return;
      if (this.HasAbilities)
        this.UpdateAbilities();
      if (this.AIType != UnitAIType.None)
      {
        this.UpdateFlaredTargetResponse();
        this.UpdateAI();
      }
      if (this.CurrentOrder != null)
        this.UpdateOrders();
      this.UpdateMove();
      this.UpdateChargingMovement();
      if (this.HasUnitSpawner)
        this.UnitSpawner.Update();
      this.UpdateStatusEffects();
      // The flag is set before InstaKill so that death handling can tell self-destruction apart.
      // The timer is then invalidated so the kill cannot fire again, which also makes
      // DidSelfDestruct return true.
      if (this.mSelfDestructTime.GameTimerHasFinished(this.mSimulation.CurrentGameTime))
      {
        this.IsDeadBySelfDestruction = true;
        this.InstaKill(false);
        this.mSelfDestructTime = RTSSimulation.cInvalidGameTime;
      }
      this.UpdateImpossibleTargets();
      this.UpdateTaunt();
      this.UpdateDistractions();
    }

    /// <summary>
    /// Installs a private copy of baseMods with copy-on-write enabled. A null argument, a second
    /// call without forceOverride, or modifiers built for different cached values only raise an
    /// assert and change nothing.
    /// </summary>
    public void SetBaseStatModifiers(UnitStatModifiers baseMods, bool forceOverride = false)
    {
      if (baseMods == null)
      {
        BFDebug.Assert("baseMods != null: {0}", new object[1]
        {
          (object) this
        });
      }
      else if (this.StatModifiers != null && !forceOverride)
      {
        BFDebug.Assert("StatModifiers already set: {0}", new object[1]
        {
          (object) this
        });
      }
      else
      {
        if ((object) baseMods.UnitCardCachedValues != (object) this.CachedValues)
        {
          BFDebug.Assert("baseMods.UnitCardCachedValues == CachedValues: {0}, {1} != {2}", new object[3]
          {
            (object) this,
            (object) baseMods.UnitCardCachedValues,
            (object) this.CachedValues
          });
        }
        else
        {
          // Initial stats are re-derived only when existing modifiers are being replaced. A first
          // assignment leaves that step to normal spawn setup.
          bool flag = this.StatModifiers != null && forceOverride;
          this.StatModifiers = baseMods.Clone();
          this.StatModifiers.CopyOnWrite = true;
          if (!flag)
            return;
          this.SetupInitialStats();
        }
      }
    }
  }
}
