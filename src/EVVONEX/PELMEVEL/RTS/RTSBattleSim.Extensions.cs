/*
 * Turns simulation actions into tagged message objects and hands them to RTSBattleSim, so each
 * kind of command or presentation event is built the same way wherever it is sent. The command
 * builders copy their arguments into a command object whose Type holds an RTSBattleSim.SimCommand
 * value cast to int, then pass it to QueueCommand. The event raisers first test HasUxEventListener
 * and return before allocating anything when it is false. Otherwise they fill an event object
 * whose Type holds an RTSBattleSim.SimEvent value, may fill its Instigator or Attacker through
 * helper setters that also take the sim, and pass it to RaiseSimEvent. The class holds no state;
 * every value comes from the arguments or from the sim.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// An extension class to ensure consistency when passing commands and events around the Sim and UXWorld.
    /// If the same command/event is passed multiple times, then we should create an extension method and use this to ensure consistency. 
    /// </summary>
    public static class RTSBattleSimExtensions
    {
        /// <summary>
        /// Queues a garrison-spawn command for one unit id. Like every command here except the two
        /// Internal* ones, it passes false as the second argument of QueueCommand; the Internal*
        /// commands pass true.
        /// </summary>
        public static void SimCommandFTUEGarrisonSpawn(this RTSBattleSim sim, int unitID)
        {
            var command = new FTUEGarrisonSpawnCommand
            {
                Type = (int) RTSBattleSim.SimCommand.GarrisonSpawnFTUE,
                UnitId = unitID
            };

            // The false flag is set per command kind, not per call, so every caller of this method
            // queues the command the same way.
            sim.QueueCommand(command, false);
        }
        
        /// <summary>
        /// Queues a command whose only payload is its EnableManaRecovery Type tag; no unit id or
        /// amount is attached.
        /// </summary>
        public static void SimCommandFTUEEnableManaRecovery(this RTSBattleSim sim)
        {
            var command = new FTUEEnableManaRecoveryCommand
            {
                Type = (int) RTSBattleSim.SimCommand.EnableManaRecovery
            };

            sim.QueueCommand(command, false);
        }

        #region Battle Commands
        /// <summary>
        /// Command sent internally to move an entire squad of units to a point.
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="location"></param>
        /// <param name="squadIdx"></param>
        public static void InternalSimCommandMoveSquadToLocation(this RTSBattleSim sim,
            Vec2i16 location,
            int squadIdx = -1)
        {
            // Moving a squad reuses ArmyAttackCommand, and only the InternalMoveSquad Type
            // separates it from an attack. TargetId, UnitId and Duration are left at their
            // defaults. If the caller omits squadIdx, SquadIndex is sent as -1.
            var command = new ArmyAttackCommand
            {
                Type = (int) RTSBattleSim.SimCommand.InternalMoveSquad,
                SquadIndex = squadIdx,
                Location = location
            };

            // Both internal battle commands pass true here, unlike the setup and player-facing
            // commands, which pass false. What the flag changes is decided inside QueueCommand.
            sim.QueueCommand(command, true);
        }

        /// <summary>
        /// Launch an attack from a unit to a target
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="instanceID"></param>
        /// <param name="squadID"></param>
        /// <param name="targetInstanceID"></param>
        public static void InternalSimCommandAttack(this RTSBattleSim sim, int instanceID, int squadID,
            int targetInstanceID, FixedPointNumber duration, Vec2i16 location)
        {
            // Each argument lands in the command unchanged: instanceID becomes UnitId, squadID
            // becomes SquadIndex and targetInstanceID becomes TargetId, together with the duration
            // and location. The command class is the same one the squad move uses, tagged
            // InternalAttack instead.
            var command = new ArmyAttackCommand
            {
                Type = (int) RTSBattleSim.SimCommand.InternalAttack,
                TargetId = targetInstanceID,
                Location = location,
                UnitId = instanceID,
                SquadIndex = squadID,
                Duration = duration
            };

            sim.QueueCommand(command, true);
        }

        /// <summary>
        /// Casts take their values from an RTSEffectArgs rather than from separate parameters, so
        /// the caller's args object decides the trigger, source, target and position.
        /// </summary>
        public static void SimCommandCastAbility(this RTSBattleSim sim, RTSEffectArgs args)
        {
            // Copies five fields of args into the command instead of storing the args object
            // itself: trigger, ability handle, source id, target id and target position. Later
            // changes to the args instance therefore do not reach the queued command.
            var command = new CastAbilityCommand
            {
                Type = (int) RTSBattleSim.SimCommand.CastAbility,
                Trigger = args.Trigger,
                SourceAbilityHandle = args.SourceAbilityHandle,
                SourceInstanceId = args.SourceId,
                TargetInstanceId = args.TargetId,
                TargetPosition = args.TargetPosition
            };

            sim.QueueCommand(command, false);
        }

        /// <summary>
        /// Queues an automatic battle start. No argument besides the sim is needed.
        /// </summary>
        public static void SimCommandBattleAutoStartCommand(this RTSBattleSim sim)
        {
            // The BattleAutoStart Type tag is the whole payload.
            var command = new BattleAutoStartCommand {Type = (int) RTSBattleSim.SimCommand.BattleAutoStart};
            sim.QueueCommand(command, false);
        }

        /// <summary>
        /// Uses the same RTSEffectArgs input as SimCommandCastAbility but sends less of it.
        /// </summary>
        public static void SimCommandInvokeUserActivatedAbility(this RTSBattleSim sim, RTSEffectArgs args)
        {
            // Only the ability handle and the source id are taken from args. Trigger, target id
            // and target position are not sent, unlike SimCommandCastAbility.
            var command = new InvokeUserActivatedAbilityCommand
            {
                Type = (int) RTSBattleSim.SimCommand.InvokeUserActivatedAbility,
                SourceAbilityHandle = args.SourceAbilityHandle,
                SourceInstanceId = args.SourceId
            };

            sim.QueueCommand(command, false);
        }
        
        public static void SimCommandExitBattle(this RTSBattleSim sim)
        {
            // The ExitBattle command carries nothing but its Type tag.
            var command = new ExitBattleCommand {Type = (int)RTSBattleSim.SimCommand.ExitBattle};

            sim.QueueCommand(command, false);
        }

        #endregion

        #region Battle Events

        public static void UxEventSummon(this RTSBattleSim sim, int instanceID, ProtoId protoId)
        {
            // Every event raiser below starts with this test, so nothing is allocated or looked up
            // when no listener exists. Any argument checks placed after it are likewise skipped in
            // that case.
            if (!sim.HasUxEventListener)
                return;

            // The event carries both the per-instance id passed in and the ProtoId, and the two
            // are not checked against each other here.
            var simEvt = new SummonUnitEvent
            {
                Type = (int) RTSBattleSim.SimEvent.SummonUnit,
                InstanceId = instanceID,
                ProtoUnitId = protoId
            };

            sim.RaiseSimEvent(simEvt);
        }

        /// <summary>
        /// The ability and the stone flag are optional. Callers that omit them get only the
        /// attacker-derived instigator and Stoned false.
        /// </summary>
        public static void UxEventDie(this RTSBattleSim sim, int instanceID, int attackerId,
            RTSAbility ability = null, bool killedByStone = false)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new UnitDiedEvent {Type = (int) RTSBattleSim.SimEvent.Die, TargetId = instanceID};
            // Fills the instigator from the attacker id alone, using the two-argument
            // SetFromUnitAndEffect. A non-null ability then overwrites Instigator.Ability after
            // that call, so an explicit ability takes precedence over whatever the setter stored
            // there.
            evt.Instigator.SetFromUnitAndEffect(sim, attackerId);
            // killedByStone defaults to false, so a call that omits it sends Stoned as false.
            evt.Stoned = killedByStone;
            if (ability != null)
                evt.Instigator.Ability = ability;

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventPlayEffectInWorld(this RTSBattleSim sim, FVector2 targetPos, RTSAbility ability,
            ProtoAbilityUx ux = null)
        {
            if (!sim.HasUxEventListener)
                return;

            // With no ux given, the UX proto is looked up through the ability's proto. This path
            // needs a non-null ability, and the cast throws if the looked-up proto is not a
            // ProtoAbilityUx. The lookup runs only after the listener check.
            if (ux == null)
                ux = (ProtoAbilityUx) ability.Proto.UxId.Proto;

            var evt = new PlayEffectInWorldEvent
            {
                Type = (int) RTSBattleSim.SimEvent.PlayEffectInWorld,
                TargetPos = targetPos,
                Ability = ability,
                AbilityUx = ux
            };

            sim.RaiseSimEvent(evt);
        }

        /// <summary>
        /// bulletTime and bulletHitTime are passed through unchanged as the launch and hit times.
        /// abilityIndex both picks the ability for the damage estimate and goes into Attacker.
        /// </summary>
        public static void UxEventAttack(this RTSBattleSim sim,
            RTSBattleObject attacker, RTSBattleObject target, TimeSpan bulletTime, TimeSpan bulletHitTime,
            int abilityIndex)
        {
            if (!sim.HasUxEventListener)
                return;

            // StartPoint always comes from the attacker, but TargetId and EndPoint are filled only
            // when a target exists. With a null target they stay at their default values.
            var atkEvt = new AttackEvent
            {
                Type = (int) RTSBattleSim.SimEvent.Attack,
                StartPoint = attacker.CenterPoint,
                BulletLaunchTime = bulletTime,
                BulletHitTime = bulletHitTime,
            };

            if (target != null)
            {
                atkEvt.TargetId = target.InstanceID;
                atkEvt.EndPoint = target.CenterPoint;
            }

            // Attacker is filled even when abilityIndex is negative. Handling of that index is
            // left to Set.
            atkEvt.Attacker.Set(attacker, abilityIndex);
            // The damage estimate needs three things: a real ability index (abilityIndex >= 0), a
            // non-null target, and a target other than the attacker. For example, abilityIndex -1,
            // or a unit attacking itself, leaves EstimatedDamagePercentage at its default.
            // abilityIndex 2 against another unit calls GetDamage on Abilities[2].
            if (abilityIndex >= 0 && (attacker != target) && target != null)
            {
                var ability = attacker.Abilities[abilityIndex];
                // GetDamage receives FixedPointNumber.OneHundred as its first argument plus the
                // sim and the target. Its result is stored as the percentage estimate.
                atkEvt.EstimatedDamagePercentage = ability.GetDamage(FixedPointNumber.OneHundred, sim, target);
            }

            sim.RaiseSimEvent(atkEvt);
        }

        public static void UxEventChainLightning(this RTSBattleSim sim, RTSBattleObject source, RTSBattleObject target, FixedPointNumber projectileSpeed, RTSBaseEffect effectInstigator)
        {
            if (!sim.HasUxEventListener)
                return;

            // This raiser checks both units for null, as the distraction raisers do, and skips the
            // event without error. Most other raisers dereference their unit argument directly.
            if (source == null || target == null)
                return;

            var newEntry = new ChainLightningEvent
            {
                Type = (int)RTSBattleSim.SimEvent.ChainLightning,
                SourceID = source.InstanceID,
                TargetID = target.InstanceID,
                ProjectileSpeed = projectileSpeed
            };

            // The next line overwrites any UnitId that SetFromRuntimeEffect stored, so the
            // instigator always names the source unit of this link. Swapping the two lines would
            // let the effect's unit id win instead.
            newEntry.Instigator.SetFromRuntimeEffect(sim, effectInstigator);
            newEntry.Instigator.UnitId = source.InstanceID;

            sim.RaiseSimEvent(newEntry);
        }

        /// <summary>
        /// The taunt, charm, heal-over-time and lightning raisers share one shape. A bool goes into
        /// the event unchanged, so the same Type reports whichever state the caller passes.
        /// </summary>
        public static void UxEventUnitTaunt(this RTSBattleSim sim, RTSBattleObject unit, bool taunt, ProtoId abilityUX)
        {
            if (!sim.HasUxEventListener)
                return;

            // The ability UX id is sent as a ProtoId together with the taunt flag. No instigator
            // is attached.
            var evt = new TauntEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TauntUnitIndicator,
                TargetID = unit.InstanceID,
                ProtoAbilityUX = abilityUX,
                Taunt = taunt
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitCharmed(this RTSBattleSim sim, RTSBattleObject unit, bool charmed,
            ProtoId abilityUX)
        {
            if (!sim.HasUxEventListener)
                return;

            // Same shape as the taunt event, with Charmed carrying the state.
            var evt = new CharmEvent
            {
                Type = (int) RTSBattleSim.SimEvent.CharmUnitIndicator,
                TargetID = unit.InstanceID,
                ProtoAbilityUX = abilityUX,
                Charmed = charmed
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventHealOverTime(this RTSBattleSim sim, RTSBattleObject unit, bool healing, ProtoId abilityUX)
        {
            if (!sim.HasUxEventListener)
                return;

            // Healing carries the state the caller passes, and no instigator is recorded.
            // UxEventHealFromDamage below does record one.
            var evt = new HealOverTimeEvent
            {
                Type = (int)RTSBattleSim.SimEvent.HealOverTimeUnitIndicator,
                TargetID = unit.InstanceID, 
                ProtoAbilityUX = abilityUX,
                Healing = healing
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventHealFromDamage(this RTSBattleSim sim, RTSBattleObject target, RTSBaseEffect effectInstigator, bool healing, ProtoId abilityUX)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new HealFromDamageEvent
            {
                Type = (int)RTSBattleSim.SimEvent.HealFromDamageUnitIndicator,
                TargetID = target.InstanceID,
                ProtoAbilityUX = abilityUX,
                Healing = healing
            };

            // Here the instigator comes from the effect alone, with no separate unit id argument.
            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventOnLightning(this RTSBattleSim sim, RTSBattleObject target, bool active)
        {
            if (!sim.HasUxEventListener)
                return;

            // Active is the only payload besides the target id. No ability UX or instigator is
            // attached.
            var evt = new OnLightningEvent
            {
                Type = (int)RTSBattleSim.SimEvent.OnLightningUnitIndicator,
                TargetID = target.InstanceID,
                Active = active
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitRespondingToTaunt(this RTSBattleSim sim, RTSBattleObject responder)
        {
            if (!sim.HasUxEventListener)
                return;

            // Only the responder's instance id is sent. The flare response below has the same
            // shape under its own Type.
            var evt = new TauntUnitResponseEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TauntUnitResponse,
                ResponderInstanceID = responder.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitRespondingToFlare(this RTSBattleSim sim, RTSBattleObject responder)
        {
            if (!sim.HasUxEventListener)
                return;

            // Mirrors the taunt response: one responder id, no instigator.
            var evt = new FlaredUnitResponseEvent
            {
                Type = (int) RTSBattleSim.SimEvent.FlaredUnitResponse,
                ResponderInstanceID = responder.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        /// <summary>
        /// Each resource defaults to 0. For example, UxEventResourcesStolen(sim, 7, gold: 50) sends
        /// food 0, gold 50 and wood 0 for unit 7.
        /// </summary>
        public static void UxEventResourcesStolen(this RTSBattleSim sim, int instanceID, int food = 0, int gold = 0,
            int wood = 0)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new ResourcesStolenEvent
            {
                Type = (int) RTSBattleSim.SimEvent.ResourcesStolen,
                InstanceId = instanceID,
                FoodStolen = food,
                GoldStolen = gold,
                WoodStolen = wood
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventRewardItemsReleased(this RTSBattleSim sim, int targetId, RandomItemResult item)
        {
            if (!sim.HasUxEventListener)
                return;

            // The item result is attached by reference together with the target id.
            var evt = new RewardItemsReleasedEvent()
            {
                Type = (int)RTSBattleSim.SimEvent.RewardItemsReleased,
                TargetId = targetId,
                Item = item
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventBattleStarted(this RTSBattleSim sim)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new BattleStartedEvent {Type = (int) RTSBattleSim.SimEvent.BattleStarted};

            sim.RaiseSimEvent(evt);
        }

        /// <summary>
        /// scouting and toNewOpponent default to false, so a plain call reports a normal battle end
        /// that returns to the builder.
        /// </summary>
        public static void UxEventBattleComplete(this RTSBattleSim sim, BattleSummary summary, bool victorious,
            bool scouting = false, bool toNewOpponent = false)
        {
            if (!sim.HasUxEventListener)
                return;

            // GeneratedBattle and MapId are read from the sim at the moment this is raised.
            // ReturnToBuilder is the inverse of toNewOpponent: the default false gives true, and
            // passing true gives false.
            var evt = new BattleCompletedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.BattleComplete,
                BattleSummary = summary,
                GeneratedBattle = sim.GeneratedBattle,
                Scouting = scouting,
                Victorious = victorious,
                MapId = sim.Map.Id,
                ReturnToBuilder = !toNewOpponent,
            };

            sim.RaiseSimEvent(evt);
        }

        /// <summary>
        /// Takes an explicit time for lifecycle states that have one. The overload below supplies a
        /// fixed time instead.
        /// </summary>
        public static void UxEventBattleEndingDueToIdleUnits(this RTSBattleSim sim, BattleEndingDueToIdleUnitsEvent.Lifecycle state, TimeSpan time)
        {
            if (!sim.HasUxEventListener)
                return;

            // State and Time are sent exactly as passed.
            var evt = new BattleEndingDueToIdleUnitsEvent
            {
                Type = (int)RTSBattleSim.SimEvent.BattleEndingDueToIdleUnits,
                State = state,
                Time = time
            };

            sim.RaiseSimEvent(evt);
        }
        
        /// <summary>
        /// Forwards to the overload above with RTSSimulation.cInvalidGameTime as the time. The
        /// listener check therefore happens only once, inside that overload.
        /// </summary>
        public static void UxEventBattleEndingDueToIdleUnits(this RTSBattleSim sim, BattleEndingDueToIdleUnitsEvent.Lifecycle state)
        {
            UxEventBattleEndingDueToIdleUnits(sim, state, RTSSimulation.cInvalidGameTime);
        }

        public static void UxEventDamageDone(this RTSBattleSim sim, int instigatorId, RTSBaseEffect effectInstigator,
            int targetId, DamageValue damage, bool died)
        {
            if (!sim.HasUxEventListener)
                return;

            // Damage and health regen both raise ModifyHealthEvent with the same Type and fields.
            // A listener can tell them apart only through the damage value and the instigator.
            var evt = new ModifyHealthEvent
            {
                Type = (int) RTSBattleSim.SimEvent.ModifyHealth,
                TargetId = targetId,
                Damage = damage
            };

            // The instigator is built from both the unit id and the effect, using the
            // three-argument SetFromUnitAndEffect.
            evt.Instigator.SetFromUnitAndEffect(sim, instigatorId, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventArmorRegen(this RTSBattleSim sim, int healerId, RTSBaseEffect effectInstigator,
            int targetId, DamageValue damage)
        {
            if (!sim.HasUxEventListener)
                return;

            // Armor regen uses its own ModifyArmorEvent and ModifyArmor Type rather than the
            // health event.
            var evt = new ModifyArmorEvent
            {
                Type = (int) RTSBattleSim.SimEvent.ModifyArmor,
                TargetId = targetId,
                Damage = damage
            };

            // The healer id is the instigating unit, combined with the effect as in the health
            // variants.
            evt.Instigator.SetFromUnitAndEffect(sim, healerId, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventHealthRegen(this RTSBattleSim sim, int healerId, RTSBaseEffect effectInstigator, int targetId,
            DamageValue damage)
        {
            if (!sim.HasUxEventListener)
                return;

            // The event is identical in form to UxEventDamageDone. Here the healer id fills the
            // instigator's unit.
            var evt = new ModifyHealthEvent
            {
                Type = (int) RTSBattleSim.SimEvent.ModifyHealth,
                TargetId = targetId,
                Damage = damage
            };

            evt.Instigator.SetFromUnitAndEffect(sim, healerId, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventDeployLocationInvalid(this RTSBattleSim sim, ProtoId unitId, string tempDetails = null)
        {
            if (!sim.HasUxEventListener)
                return;

            // tempDetails defaults to null and is passed on unchanged.
            var evt = new DeployLocationInvalidEvent
            {
                Type = (int) RTSBattleSim.SimEvent.DeployLocationInvalid,
                UnitId = unitId,
                TempDetails = tempDetails
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventInvokeUserActivatedAbilityResponse(this RTSBattleSim sim,
            InvokeUserActivatedAbilityResult result)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Type tag is InvokeUserActivatedAbilityFailure for every call, and the Result
            // field carries the outcome the caller passes.
            var evt = new InvokeUserActivatedAbilityResponseEvent
            {
                Type = (int) RTSBattleSim.SimEvent.InvokeUserActivatedAbilityFailure,
                Result = result
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventSpawnFlare(this RTSBattleSim sim, FVector2 location, int targetID = -1)
        {
            if (!sim.HasUxEventListener)
                return;

            // targetID defaults to -1, and that value is sent as is when no target unit is given.
            var evt = new SpawnFlareEvent
            {
                Type = (int) RTSBattleSim.SimEvent.SpawnFlare,
                TargetId = targetID,
                Location = location
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventGetStar(this RTSBattleSim sim, bool[] starList)
        {
            if (!sim.HasUxEventListener)
                return;

            // The List constructor copies the flags, so later writes to the caller's array do not
            // change the event. A null starList makes this constructor throw
            // ArgumentNullException, but only when a listener exists.
            var evt = new BattleStarGainedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.StarGained, 
                StarList = new System.Collections.Generic.List<bool>(starList)
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventCastAbilityInvalid(this RTSBattleSim sim, AbilityCanInvokeResult result, ProtoAbility ability)
        {
            if (!sim.HasUxEventListener)
                return;

            // The invoke result and the ability proto are both attached, so a listener receives
            // the reason together with the ability it concerns.
            var evt = new CastAbilityInvalidEvent
            {
                Type = (int) RTSBattleSim.SimEvent.CastAbilityInvalid,
                CanInvokeResult = result,
                Ability = ability
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventAbilityCast(this RTSBattleSim sim, int powerCast)
        {
            if (!sim.HasUxEventListener)
                return;

            // powerCast is sent as the only payload.
            var evt = new AbilityCastEvent
            {
                Type = (int) RTSBattleSim.SimEvent.AbilityCast,
                PowerCast = powerCast
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventArmyChanged(this RTSBattleSim sim, bool squadDeployed = false)
        {
            if (!sim.HasUxEventListener)
                return;

            // squadDeployed defaults to false, so a call without it reports a generic army change.
            var evt = new ArmyChangedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.ArmyChanged,
                SquadDeployed = squadDeployed
            };

            sim.RaiseSimEvent(evt);
        }

        /// <summary>
        /// EVENT - While Burning
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="target"></param>
        /// <param name="effectInstigator"></param>
        /// <param name="expirationHandle"></param>
        public static void UxEventDotStarted(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator, EffectLifeTimeHandle expirationHandle)
        {
            if (!sim.HasUxEventListener)
                return;

            // Started and Finished share the DamageOverTime Type and differ in Kind. Both carry
            // the expiration handle and an instigator built from the effect.
            var evt = new DamageOverTimeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.DamageOverTime,
                Kind = DamageOverTimeEvent.EventKind.Started,
                TargetId = target.InstanceID,
                ExpirationHandle = expirationHandle
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventDotFinished(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator, EffectLifeTimeHandle expirationHandle, bool finishedDueToClearAll = false)
        {
            if (!sim.HasUxEventListener)
                return;

            // FinishedDueToClearAll defaults to false and is set only on the Finished kind.
            var evt = new DamageOverTimeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.DamageOverTime,
                Kind = DamageOverTimeEvent.EventKind.Finished,
                TargetId = target.InstanceID,
                ExpirationHandle = expirationHandle,
                FinishedDueToClearAll = finishedDueToClearAll
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventStunStarted(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator, TimeSpan finalTick, FVector2 endPos, bool isKnockback, bool isFlinch, 
            bool isThrowUnit, bool isFinisherVictim, bool isCyclone, bool isIndefinite, StunEffectType stunType)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Started kind carries everything about the stun in one event: final tick, end
            // position, six flags and the stun type.
            var evt = new StunnedUnitEvent
            {
                Type = (int) RTSBattleSim.SimEvent.StunnedUnit,
                Kind = StunnedUnitEvent.EventKind.Started,
                TargetId = target.InstanceID,
                FinalTick = finalTick,
                EndPos = endPos,
                IsKnockback = isKnockback,
                IsFlinch = isFlinch,
                IsThrowUnit = isThrowUnit, 
                IsFinisherVictim = isFinisherVictim, 
                IsCyclone = isCyclone,
                IsIndefinite = isIndefinite,
                StunType = stunType
            };

            // The instigator is set from the runtime effect after the initializer, the same order
            // the other raisers use.
            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventStunFinished(this RTSBattleSim sim, RTSBattleObject target, TimeSpan finalTick)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Finished kind carries only the target and the final tick: no instigator,
            // position, flags or stun type.
            var evt = new StunnedUnitEvent
            {
                Type = (int)RTSBattleSim.SimEvent.StunnedUnit,
                Kind = StunnedUnitEvent.EventKind.Finished,
                TargetId = target.InstanceID,
                FinalTick = finalTick
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventStunExtended(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator, TimeSpan finalTick, StunEffectType stunType)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Extended kind sends a new final tick and stun type with the instigator, but no
            // position or flags.
            var evt = new StunnedUnitEvent
            {
                Type = (int)RTSBattleSim.SimEvent.StunnedUnit,
                Kind = StunnedUnitEvent.EventKind.Extended,
                TargetId = target.InstanceID,
                FinalTick = finalTick,
                StunType = stunType
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventChangeUxStarted(this RTSBattleSim sim, RTSBattleObject target,
            ProtoId uxId, TimeSpan finishTime, ProtoId sourceAbilId)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Started kind carries the new UX id and the finish time as FinalTick.
            var evt = new UxChangedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UxChanged,
                Kind = UxChangedEvent.EventKind.Started,
                NewUxId = uxId,
                TargetId = target.InstanceID,
                FinalTick = finishTime
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUxChangeFinished(this RTSBattleSim sim, RTSBattleObject target, TimeSpan finishTime)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Finished kind leaves NewUxId at its default and sends only the target and the
            // finish time.
            var evt = new UxChangedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UxChanged,
                Kind = UxChangedEvent.EventKind.Finished,
                TargetId = target.InstanceID,
                FinalTick = finishTime
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitChangedTeams(this RTSBattleSim sim, int unitId, Team oldTeam, Team newTeam)
        {
            if (!sim.HasUxEventListener)
                return;

            // Both the old and the new team are sent, so a listener does not need to have tracked
            // the previous team.
            var evt = new UnitChangeTeamEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitChangedTeams,
                UnitId = unitId,
                OldTeam = oldTeam,
                NewTeam = newTeam
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventTemporaryStatChangeStarted(this RTSBattleSim sim,
            RTSBattleObject target, RTSBaseEffect effectInstigator, int tokenId, UnitStatModifier mod, 
            FixedPointNumber newValue, EffectLifeTimeHandle expirationHandle)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Started kind carries the modifier token id, the modifier, the resulting value
            // and an expiration handle, with an instigator built from the effect.
            var evt = new TemporaryUnitStatChangeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TemporaryUnitStatChange,
                Kind = TemporaryUnitStatChangeEvent.EventKind.Started,
                TargetId = target.InstanceID,
                ModTokenId = tokenId,
                StartModifier = mod,
                NewValue = newValue, 
                ExpirationHandle = expirationHandle
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventTemporaryStatChangeFinished(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator, int tokenId)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new TemporaryUnitStatChangeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TemporaryUnitStatChange,
                Kind = TemporaryUnitStatChangeEvent.EventKind.Finished,
                TargetId = target.InstanceID,
                ModTokenId = tokenId
            };

            // Unlike the Started raiser, this one builds the instigator from the owning unit of
            // the effect's parent ability plus the effect. Both effectInstigator and its
            // ParentAbility must therefore be non-null, even though only the token id and target
            // identify what finished.
            evt.Instigator.SetFromUnitAndEffect(sim, effectInstigator.ParentAbility.OwnerUnitId, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventManaChangedEvent(this RTSBattleSim sim, int change)
        {
            if (!sim.HasUxEventListener)
                return;

            // Amount is the change value exactly as passed.
            var evt = new BattleManaChangeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.BattleManaChange,
                Amount = change
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventManaRushEvent(this RTSBattleSim sim)
        {
            if (!sim.HasUxEventListener)
                return;

            // The event carries only its BattleManaRush Type.
            var evt = new BattleManaRushEvent
            {
                Type = (int)RTSBattleSim.SimEvent.BattleManaRush,
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventAIStateChange(this RTSBattleSim sim, RTSBattleObject unit,
            RTSBattleObject.AIStateType oldState, RTSBattleObject.AIStateType newState)
        {
            // This check runs before the listener check, so a transition from a state to itself
            // never raises an event, whether or not anyone listens.
            if (oldState == newState)
                return;

            if (!sim.HasUxEventListener)
                return;

            // The proto, team and AI type are read from the unit when the event is raised and sent
            // with both states.
            var evt = new UnitAIStateChangeEvent
            {
                Type = (int) RTSBattleSim.SimEvent.AIStateChanged,
                ProtoUnit = unit.ProtoUnit,
                UnitId = unit.InstanceID,
                Team = unit.Team,
                AIType = unit.AIType,
                OldState = oldState,
                NewState = newState
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitMove(this RTSBattleSim sim, RTSBattleObject unit,
            ref UnitMovementData movement)
        {
            if (!sim.HasUxEventListener)
                return;

            // Movement marked invalid is dropped. Because this test follows the listener check, it
            // is skipped when nobody listens.
            if (movement.IsInvalid)
                return;

            var evt = new UnitMoveEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitMove,
                UnitId = unit.InstanceID,
                Movement = movement
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventAbilityParametersModded(this RTSBattleSim sim,
            RTSBaseEffect effectInstigator, int targetId, EffectLifeTimeHandle expirationHandle, bool added)
        {
            if (!sim.HasUxEventListener)
                return;

            // Added tells whether the parameter change was applied or removed, and the expiration
            // handle is sent either way.
            var evt = new BattleAbilityParametersModdedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.AbilityParametersModded,
                TargetId = targetId,
                Added = added,
                ExpirationHandle = expirationHandle
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventPassiveAbilityTriggered(this RTSBattleSim sim,
            RTSBattleObject attacker, ProtoAbility.AbilityTrigger trigger, TimeSpan castTime, int abilityIndex)
        {
            if (!sim.HasUxEventListener)
                return;

            // This overload identifies the caster by unit and ability index through Attacker.Set,
            // in the same way as UxEventAttack.
            var evt = new PassiveAbilityTriggeredEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TriggerPassiveAbility,
                CastTime = castTime
            };

            evt.Attacker.Set(attacker, abilityIndex);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventPassiveAbilityTriggered(this RTSBattleSim sim,
            RTSAbility attacker, ProtoAbility.AbilityTrigger trigger, TimeSpan castTime, RTSEffectArgs args)
        {
            if (!sim.HasUxEventListener)
                return;

            var evt = new PassiveAbilityTriggeredEvent
            {
                Type = (int) RTSBattleSim.SimEvent.TriggerPassiveAbility,
                CastTime = castTime
            };

            // This overload fills Attacker from an ability object and effect args through
            // SetFromAbility, rather than from a unit and an index.
            evt.Attacker.SetFromAbility(sim, attacker, args);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitPerformingDistraction(this RTSBattleSim sim,
            RTSBaseEffect effectInstigator, RTSBattleObject distractorUnit)
        {
            if (!sim.HasUxEventListener)
                return;

            // A null distractor skips the event quietly. Only the distractor's id is sent, with no
            // instigator.
            if (distractorUnit == null)
                return;

            var evt = new UnitPerformingDistractionEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitDistraction,
                Kind = UnitPerformingDistractionEvent.EventKind.Started,
                DistractorUnitId = distractorUnit.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitFinishedDistraction(this RTSBattleSim sim, RTSBattleObject distractorUnit)
        {
            if (!sim.HasUxEventListener)
                return;

            if (distractorUnit == null)
                return;

            // Shares the UnitDistraction Type with the started raiser and differs only in Kind.
            var evt = new UnitPerformingDistractionEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitDistraction,
                Kind = UnitPerformingDistractionEvent.EventKind.Finished,
                DistractorUnitId = distractorUnit.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitDistracted(this RTSBattleSim sim,
            RTSBattleObject target, RTSBaseEffect effectInstigator, EffectLifeTimeHandle expirationHandle)
        {
            if (!sim.HasUxEventListener)
                return;

            // A null target skips the event. For a non-null target, the started kind also carries
            // the expiration handle and an instigator.
            if (target == null)
                return;

            var evt = new UnitDistractedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitDistracted,
                Kind = UnitDistractedEvent.EventKind.Started,
                TargetId = target.InstanceID,
                ExpirationHandle = expirationHandle
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitNoLongerDistracted(this RTSBattleSim sim, RTSBattleObject target)
        {
            if (!sim.HasUxEventListener)
                return;

            if (target == null)
                return;

            // The Finished kind sends only the target id.
            var evt = new UnitDistractedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitDistracted,
                Kind = UnitDistractedEvent.EventKind.Finished,
                TargetId = target.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitSelfDestruct(this RTSBattleSim sim, RTSBattleObject target,
            RTSBaseEffect effectInstigator)
        {
            if (!sim.HasUxEventListener)
                return;

            // Started, Finished and Aborted share the UnitSelfDestructState Type and differ only
            // in Kind. Only Started records an instigator.
            var evt = new UnitSelfDestructEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitSelfDestructState,
                Kind = UnitSelfDestructEvent.EventKind.Started,
                TargetId = target.InstanceID
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitSelfDestructed(this RTSBattleSim sim, RTSBattleObject target)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Finished kind carries only the target id.
            var evt = new UnitSelfDestructEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitSelfDestructState,
                Kind = UnitSelfDestructEvent.EventKind.Finished,
                TargetId = target.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitSelfAborted(this RTSBattleSim sim, RTSBattleObject target)
        {
            if (!sim.HasUxEventListener)
                return;

            // The Aborted kind likewise carries only the target id.
            var evt = new UnitSelfDestructEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitSelfDestructState,
                Kind = UnitSelfDestructEvent.EventKind.Aborted,
                TargetId = target.InstanceID
            };

            sim.RaiseSimEvent(evt);
        }

        public static void UxEventUnitPropertyChanged(this RTSBattleSim sim, RTSBaseEffect effectInstigator, int unitId,
            UnitSetPropertyType property, FixedPointNumber propertyValue)
        {
            if (!sim.HasUxEventListener)
                return;

            // The property kind and its new value are sent as passed, with an instigator built
            // from the effect.
            var evt = new UnitPropertyChangedEvent
            {
                Type = (int) RTSBattleSim.SimEvent.UnitPropertyChanged,
                UnitId = unitId,
                Property = property,
                PropertyValue = propertyValue
            };

            evt.Instigator.SetFromRuntimeEffect(sim, effectInstigator);

            sim.RaiseSimEvent(evt);
        }
        #endregion
    }
}
