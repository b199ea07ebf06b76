using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{

//////////////////////////////////////////////////////////////////////////////

/// <summary>
///		Cached data for an ability instance. Contains modified values
///		from both static data with and runtime modifications from skills.
/// </summary>
/// <remarks>
///		This type is public just because this is what multi-module
///		proto-data wants.
/// </remarks>
public sealed class CachedAbilityValues
{
	/// <summary>
	///		We add abilities from a spell later with the skill system and
	///		we don't want them to be affected by other skill effects in our
	///		list, so we need to be able to tag them as such.
	/// </summary>
	public bool WasAddedBySkill; // can't be private
	
	/// <summary>
	///		This is the owner of this cached ability values instance.
	/// </summary>
	public TeamCardCachedValues Owner { get; private set; }

	/// <summary>
	///		This proto is the ProtoAbility that we are modifying.
	/// </summary>
	public ProtoAbility Proto { get; private set; }

	public FixedPointNumber MinRange;
	public FixedPointNumber MaxRange;

	private List<CachedAbilityEffectValues> mAbilityEffectValues;

	/// <summary>
	///		Additional abilities that we will add after spell collection is
	///		complete and playables for this card on our team are updated.
	/// </summary>
	public List<ProtoSkillEffectCopyAbilityEffects> EffectsToAddFromSkills;

	#region Cached Values

	/// <summary>
	///		Our ability UX.
	/// </summary>
	public ProtoAbilityUx AbilityUx;

	/// <summary>
	///		The root effect for this ability.
	/// </summary>
	public ProtoAbilityEffect RootEffect;

	/// <summary>
	///		Cost to activate this ability.
	/// </summary>
	public int ActivationCost;

	/// <summary>
	///		Damage of this ability if it has any.
	/// </summary>
	public FixedPointNumber RootEffectAmount;

	/// <summary>
	///		Duration of the root effect if it has a duration.
	/// </summary>
	public TimeSpan RootEffectDurationTimeSpan;

	/// <summary>
	///		Time it takes for us to cast this ability.
	/// </summary>
	public FixedPointNumber CastTime;
	
	/// <summary>
	///		Cooldown for the ability of this card.
	/// </summary>
	public FixedPointNumber CooldownTime;
		
	/// <summary>
	///		Warmup for the ability of this card.
	/// </summary>
	public TimeSpan WarmupTimeSpan;

	#endregion

	#region Constructor

	/// <summary>
	/// Builds values for a plain ability; range comes from the ability proto itself.
	/// </summary>
	public CachedAbilityValues(TeamCardCachedValues owner, ProtoAbility ability)
	{
		Owner = owner;
		Proto = ability;
		MinRange = Proto.MinRange;
		MaxRange = Proto.MaxRange;
		InitializeStaticData();
		InitializeAbilityEffectValues();
	}

	/// <summary>
	/// Builds values for a spell; range comes from the spell rather than from its ability proto.
	/// </summary>
	public CachedAbilityValues(TeamCardCachedValues owner, ProtoSpell spell)
	{
		Owner = owner;
		Proto = spell.Ability;
		MinRange = spell.MinRange;
		MaxRange = spell.MaxRange;
		InitializeStaticData();
		InitializeAbilityEffectValues();
	}

	#endregion

	public bool HasEffectsToAddFromSkills
	{
		get
		{
			return EffectsToAddFromSkills != null && EffectsToAddFromSkills.Count > 0;
		}
	}

	public TimeSpan CastTimeSpan
	{
		get
		{
			return TimeUtils.ToTimeSpan(CastTime);
		}
	}

	public TimeSpan CooldownTimeSpan
	{
		get
		{
			return TimeUtils.ToTimeSpan(CooldownTime);
		}
	}
	
	/// <summary>
	///		This should be called only once when cached values is created for this card for this team.
	/// </summary>
	private void InitializeStaticData()
	{
		RTSBattleSim sim = Owner.Owner.Sim;
		ProtoGod god = sim.GeneratedBattle.AttackerGod;
		RuntimeCardReference cardRef = Owner.Card;
		ProtoCard proto = cardRef.CardProto;
		ProtoSpell spell = cardRef.ProtoSpell;
		ProtoUnit unit = cardRef.ProtoUnit;

		// Default UX from the ability proto; spell cards override it just below.
		AbilityUx = (ProtoAbilityUx)Proto.UxId.Proto;

		if (proto != null)
		{
			if (proto.IsSpellCard)
			{
				AbilityUx = cardRef.ProtoSpell.AbilityUx;
			}

			if (proto.IsSpellCard)
			{
				// Costs are indexed by the attacker god's id, so the same card can cost different
				// mana per god.
				ActivationCost = proto.TryGetSpellForLevel(cardRef.Stars).GodManaCost[god.Id];
			}
			else if (proto.IsUnitCard)
			{
				ActivationCost = proto.TryGetUnitForLevel(cardRef.Stars).GodManaCost[god.Id];
			}
		}
			
		RootEffect = Proto.RootEffect;
		
		// A spell takes its amount from the card reference; anything else takes it from the root
		// effect, and stays zero without one.
		RootEffectAmount = FixedPointNumber.Zero;
		if (spell != null)
		{
			RootEffectAmount = cardRef.Damage;
		}
		else
		{
			if (RootEffect != null)
			{
				RootEffectAmount = RootEffect.Amount;
			}
		}
			
		// A spell takes its duration from the spell; anything else takes it from the root effect,
		// and stays zero without one.
		RootEffectDurationTimeSpan = TimeSpan.Zero;
		if (spell != null)
		{
			RootEffectDurationTimeSpan = TimeUtils.ToTimeSpan(spell.EffectDuration);
		}
		else
		{
			if (RootEffect != null)
			{
				RootEffectDurationTimeSpan = RootEffect.Duration;
			}
		}

		CastTime = Proto.GetCastTime(unit);

		// Dice-roll-triggered abilities take the cooldown with no unit and skip every card-level
		// override below.
		if (Proto.Triggers[(int)EventTrigger.DiceRollSpell])
		{
			CooldownTime = Proto.GetCooldown(null);
		}
		else
		{
			CooldownTime = Proto.GetCooldown(unit);

			if (proto != null)
			{
				if (proto.IsSpellCard)
				{
					// A spell card's level cooldown replaces the ability cooldown taken above.
					CooldownTime = TimeUtils.ToFixedPointNumber(proto.TryGetSpellForLevel(cardRef.Stars).Cooldown);
					if (!proto.IsFlareCard)
					{
						// Flare cards are exempt from the god's spell cooldown modifier; a
						// negative modifier can push the sum below zero, so it is clamped to zero.
						CooldownTime += sim.GeneratedBattle.AttackerGod.SpellCooldownModifier;

						if (CooldownTime < FixedPointNumber.Zero)
						{
							CooldownTime = FixedPointNumber.Zero;
						}
					}
				}
				// it's a card with _any_ summon that doesn't come from a skill, because skills
				// would trigger abilities not along the card cooldown. summons off the unit proto
				// are basically always card summons
				else if (proto.IsUnitCard && Proto.SummonEffect != null)
				{
					// Unit cards override only when the ability summons; other unit abilities keep
					// the proto cooldown.
					CooldownTime = TimeUtils.ToFixedPointNumber(proto.TryGetUnitForLevel(cardRef.Stars).Cooldown);
				}
			}
		}

		WarmupTimeSpan = TimeSpan.Zero;
		// Negative one in the proto means no warmup is set there, so the card's level data
		// supplies it; otherwise the proto value wins.
		if (Proto.Warmup != FixedPointNumber.NegativeOne)
		{
			WarmupTimeSpan = TimeUtils.ToTimeSpan(Proto.Warmup);
		}
		else
		{
			if (proto != null)
			{
				if (proto.IsSpellCard)
				{
					WarmupTimeSpan = proto.TryGetSpellForLevel(cardRef.Stars).Warmup;
				}
				else if (proto.IsUnitCard)
				{
					WarmupTimeSpan = proto.TryGetUnitForLevel(cardRef.Stars).Warmup;
				}
			}
		}
	}

	private void InitializeAbilityEffectValues()
	{
		// Without effects the list stays null, and every index lookup below must tolerate that.
		if(Proto.Effects == null) return;

		// One slot per proto effect, left null until a skill touches that effect, so slot i always
		// lines up with effect i.
		mAbilityEffectValues = new List<CachedAbilityEffectValues>(Proto.Effects.Count);

		for(int i = 0; i < Proto.Effects.Count; i++)
			mAbilityEffectValues.Add(null);
	}

	internal void InitializeAfterAddedToOwner()
	{
		// Like InitializeAbilityEffectValues, this tolerates a null Proto.Effects.
		if(Proto.Effects != null)
		foreach(var abilityEffect in Proto.Effects)
		{
			Owner.Owner.DetermineAllPlayableCards(this, abilityEffect);
		}

		// Copied effects collected from skills are processed after the proto's own, so this must
		// run after all skills have been applied.
		if(HasEffectsToAddFromSkills)
		{
			foreach(var effect in EffectsToAddFromSkills)
			{
				foreach(var abilityEffect in effect.SourceAbilityEffects)
				{
					Owner.Owner.DetermineAllPlayableCards(this, abilityEffect);
				}
			}
		}
	}
	
	/// <summary>
	///		Applies a skill effect from a skill that targets an ability from this card.
	///		We filter here.
	/// </summary>
	/// <remarks>
	///		Call tree somewhere:
	///		TeamCardCachedValues.cs->Apply->CachedValues.cs->Apply
	///		to get where we are here.
	/// </remarks>
	public void Apply(ProtoSkillAbilityEffect effect)
	{
		// Skill-added abilities are exempt, so a skill cannot stack onto an ability another skill
		// created.
		if(WasAddedBySkill) return;			// can't modify these

		switch(effect.EffectType)
		{
			case ProtoSkillEffectType.ModifyAbility:
				Apply((ProtoSkillEffectModifyAbility)effect);
				break;
			case ProtoSkillEffectType.CopyAbilityEffects:
				Apply((ProtoSkillEffectCopyAbilityEffects)effect);
				break;
			default:
				break;
		}
	}

	/// <summary>
	///		Applies a skill effect from a skill that targets an ability from this card.
	///		We filter here. This modifies the ability itself.
	/// </summary>
	private void Apply(ProtoSkillEffectModifyAbility effect)
	{
		if(WasAddedBySkill) return;		// can't modify these
		
		switch(effect.Member)
		{
			case ProtoSkillEffectModifyAbility.MemberTarget.MinRange:
				// Modifiers are additive and unclamped; MinRange can rise past MaxRange.
				MinRange += effect.MemberModifier;
				break;
			case ProtoSkillEffectModifyAbility.MemberTarget.MaxRange:
				MaxRange += effect.MemberModifier;
				break;
			default:
				break;
		}
	}

	/// <summary>
	///		OK: we are targeting the tied ability with a skill called "Copy"
	///		because we are going through the tied abiltiy and applying effects
	///		of that ability to another target ability. Makes sense, right?
	/// </summary>
	private void Apply(ProtoSkillEffectCopyAbilityEffects effect)
	{
		if(WasAddedBySkill) return;		// can't modify these

		if(EffectsToAddFromSkills == null)
			EffectsToAddFromSkills = new List<ProtoSkillEffectCopyAbilityEffects>();

		// slated for addition to the spell later on, if we get to that point
		// because something else can change an ability before we even decide
		// to add. you can check this with "E12 Conversion To Snake" which copies
		// on activation but we will likely have removed it by then because of
		// Parasite Eggs or Infested Meat
		EffectsToAddFromSkills.Add(effect);
	}

	/// <summary>
	///		Applies a skill effect from a skill that targets any effect in the ability from us.
	///		We filter here. This modifies an ability effect for this ability.
	/// </summary>
	/// <remarks>
	///		Call tree somewhere:
	///		TeamCardCachedValues.cs->Apply->CachedValues.cs->Apply
	///		to get where we are here.
	/// </remarks>
	public void Apply(ProtoSkillAbilityEffectEffect effect)
	{
		if(WasAddedBySkill) return;		// can't modify these

		// Without a list there are no effects to modify; an index past the end is ignored.
		if(mAbilityEffectValues == null) return;

		if(!effect.AppliesToAllEffects && mAbilityEffectValues != null && effect.AbilityEffectIndex >= mAbilityEffectValues.Count)
		{
			return;
		}

		if(effect.AppliesToAllEffects)
		{
			for(int i = 0; i < mAbilityEffectValues.Count; i++)
			{
				if(mAbilityEffectValues[i] == null)
				{
					// Slots are created lazily, so a null slot means the effect has no mods.
					mAbilityEffectValues[i] = new CachedAbilityEffectValues();
				}
				mAbilityEffectValues[i].Apply(effect);
			}
		}
		else
		{
			if(mAbilityEffectValues[effect.AbilityEffectIndex] == null)
			{
				mAbilityEffectValues[effect.AbilityEffectIndex] = new CachedAbilityEffectValues();
			}
			mAbilityEffectValues[effect.AbilityEffectIndex].Apply(effect);
		}
	}

	/// <summary>
	///		Returns true if we have any status effect values for this index, false otherwise.
	/// </summary>
	public bool HasAbilityEffectValues(int abilityEffectIndex)
	{
		// Bounds and null are all checked, so any int is a valid argument.
		return abilityEffectIndex >= 0 &&
			mAbilityEffectValues != null &&
			abilityEffectIndex < mAbilityEffectValues.Count &&
			mAbilityEffectValues[abilityEffectIndex] != null;
	}

	/// <summary>
	///		Returns true if we have any effects that modify an ability effect.
	/// </summary>
	public bool HasParameterMods(int abilityEffectIndex)
	{
		return HasAbilityEffectValues(abilityEffectIndex) &&
			mAbilityEffectValues[abilityEffectIndex].HasParameterMods;
	}
	
	/// <summary>
	///		Returns the cached ability effect values.
	/// </summary>
	public CachedAbilityEffectValues GetAbilityEffectValues(int abilityEffectIndex)
	{
		// This does no checking and can return null; call HasAbilityEffectValues first.
		return mAbilityEffectValues[abilityEffectIndex];
	}

	/// <summary>
	///		Gets a FixedPointNumber ability effect parameter value for this ability.
	/// </summary>
	/// <param name="abilityEffectIndex">index</param>
	/// <param name="param">parameter we're getting</param>
	/// <param name="baseVal">base value</param>
	/// <returns></returns>
	public FixedPointNumber CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, FixedPointNumber baseVal)
	{
		if(!HasParameterMods(abilityEffectIndex))
			return baseVal;
		
		// Callers must pick the overload matching the parameter's type; a mismatch silently
		// returns the base value.
		if(param.GetParameterType() != ProtoAbilityEffectParameterType.FixedPointNumber)
			return baseVal;

		FixedPointNumber val = baseVal;
		
		CachedAbilityEffectValues cachedAbilityEffectValues = GetAbilityEffectValues(abilityEffectIndex);

		foreach(var mod in cachedAbilityEffectValues.ModEffects)
		{
			if(mod.Parameter != param)
				continue;

			FixedPointNumber modifier = mod.ValueAsFloat;
			bool invert = mod.Invert;

			// Mods apply in the order they were added; each one sees both the untouched base and
			// the running value, so relative mods can be computed from the base rather than
			// compounding.
			val = mod.Relativity.CalculateAmount(
				modifier,
				baseVal,
				val,
				invert
			);
		}

		return val;
	}

	/// <summary>
	///		Gets an int ability effect parameter value for this ability.
	/// </summary>
	/// <param name="abilityEffectIndex">index</param>
	/// <param name="param">parameter we're getting</param>
	/// <param name="baseVal">base value</param>
	/// <returns></returns>
	public int CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, int baseVal)
	{
		if(!HasParameterMods(abilityEffectIndex))
			return baseVal;
		
		if(param.GetParameterType() != ProtoAbilityEffectParameterType.Int)
			return baseVal;

		int val = baseVal;
		
		CachedAbilityEffectValues cachedAbilityEffectValues = GetAbilityEffectValues(abilityEffectIndex);

		foreach(var mod in cachedAbilityEffectValues.ModEffects)
		{
			if(mod.Parameter != param)
				continue;

			int modifier = mod.ValueAsInt;
			bool invert = mod.Invert;

			// Same ordering as the FixedPointNumber overload, using each mod's int value.
			val = mod.Relativity.CalculateAmount(
				modifier,
				baseVal,
				val,
				invert
			);
		}

		return val;
	}

	/// <summary>
	///		Gets an TimeSpan ability effect parameter value for this ability.
	/// </summary>
	/// <param name="abilityEffectIndex">index</param>
	/// <param name="param">parameter we're getting</param>
	/// <param name="baseVal">base value</param>
	/// <returns></returns>
	public TimeSpan CalculateFinalValue(int abilityEffectIndex, ProtoAbilityEffectParameter param, TimeSpan baseVal)
	{
		if(!HasParameterMods(abilityEffectIndex))
			return baseVal;
		
		if(param.GetParameterType() != ProtoAbilityEffectParameterType.TimeSpan)
			return baseVal;

		TimeSpan val = baseVal;
		
		CachedAbilityEffectValues cachedAbilityEffectValues = GetAbilityEffectValues(abilityEffectIndex);

		foreach(var mod in cachedAbilityEffectValues.ModEffects)
		{
			if(mod.Parameter != param)
				continue;

			TimeSpan modifier = mod.ValueAsTimeSpan;
			bool invert = mod.Invert;

			// Same ordering as the FixedPointNumber overload, using each mod's TimeSpan value.
			val = mod.Relativity.CalculateAmount(
				modifier,
				baseVal,
				val,
				invert
			);
		}

		return val;
	}
}

//////////////////////////////////////////////////////////////////////////////

/// <summary>
///		This stores raw values and modified values for a battle.
///		It's more performant to precalculate these on spawn rather than on-demand.
/// </summary>
/// <remarks>
///		Based heavily on CachedValues.cs, and if there was an obvious way for me
///		to share code here I would have done so. You could kind of say that
///		CachedAbilityValues.cs is the CachedValues.cs of abilities. It just needs to be stored
///		in a dictionary because that's how we worked out how to map abilities to their
///		different unique instances in game; it's an unfortunate naming conflict, because
///		TeamCardCachedValues is a cached values instance as well, just a different one.
///	</remarks>
public sealed class CachedAbilityEffectValues
{
	public CachedAbilityEffectValues()
	{
		
	}

	/// <summary>
	///		If we have any ability mods, this will be set to non-null array.
	/// </summary>
	public List<ProtoSkillEffectModifyAbilityEffect> ModEffects { get; private set; }

	/// <summary>
	///		Returns true if we have any effects that modify an ability, false otherwise.
	/// </summary>
	public bool HasParameterMods
	{
		get { return ModEffects != null && ModEffects.Count > 0; }
	}

	/// <summary>
	///		Applies a skill effect that modifies an ability effect targeted at our owning unit.
	/// </summary>
	/// <param name="effect"></param>
	public void Apply(ProtoSkillAbilityEffectEffect effect)
	{
		switch(effect.EffectType)
		{
			case ProtoSkillEffectType.ModifyAbilityEffect:
				Apply((ProtoSkillEffectModifyAbilityEffect)effect);
				break;
			default:
				break;
		}
	}

	/// <summary>
	///		Applies effects that modify abilities.
	/// </summary>
	/// <param name="effect"></param>
	private void Apply(ProtoSkillEffectModifyAbilityEffect effect)
	{
		if(ModEffects == null)
			ModEffects = new List<ProtoSkillEffectModifyAbilityEffect>();

		// Duplicates are kept, so the same skill applied twice applies its mod twice.
		ModEffects.Add(effect);
	}
}

}
