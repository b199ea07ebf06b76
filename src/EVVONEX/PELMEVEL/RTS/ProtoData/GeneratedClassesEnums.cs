/*
 * Declares enumerations and one interface across three namespaces, for game data, session restart
 * reasons and UX; none of it holds logic, so member order alone fixes each enum's underlying
 * numbers.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	// === Enumerations ===
	public enum ProtoRandomItemConditionOperator
	{
		And,
		Or,
	}
	
	public enum ProtoRandomItemConditionType
	{
		/// <summary>
		/// None takes 0, the default value of an unassigned field of this type.
		/// </summary>
		None,
		PlayerLevel,
		TempleLevel,
		MinLeaderboardTier,
		ExactLeaderboardTier,
		MaxLeaderboardTier,
	}
	public enum ProtoSkillEffectTarget
	{
		Card,
		Unit,
		Ability,
		AbilityEffect,
	}
	
	public enum ProtoSkillEffectType
	{
		/// <summary>
		/// Starting at -1 gives AddDamageType 0, ModifyDamageKeywordModifier 1 and so on, through
		/// ModifyAbilityEffect at 13.
		/// </summary>
		None = -1,
		AddDamageType,
		ModifyDamageKeywordModifier,
		SetWorkOutputBonus,
		AddAbility,
		AddDamageTypeImmunity,
		ModifyDamageTypeResistance,
		EnableProperty,
		SetChargingBonus,
		SetFirstAttackBonus,
		SetFirstReceiveDamageBonus,
		SetTargetRetentionBonus,
		SetAlliedUnitPropertyBonus,
		ModifyAbility,
		CopyAbilityEffects,
		ModifyAbilityEffect,
	}
	
	/// <summary>
	/// Byte backing holds these values, 0 for gold through 13 for cMaxResources.
	/// </summary>
	public enum RTSResource : byte
	{
		gold,
		wood,
		stone,
		iron,
		gems,
		builders,
		dust,
		food,
		trophies,
		aether,
		ichor,
		keys,
		glory,
		/// <summary>
		/// Being last, cMaxResources equals 13, the count of the resources declared before it.
		/// </summary>
		cMaxResources,
	}
	
	public enum StunEffectType
	{
		Normal,
		Freezing,
		Stoned,
		Electric,
		/// <summary>
		/// cMaxCount equals 4, the number of stun types above it.
		/// </summary>
		cMaxCount,
	}
	
	public enum TargetingPrioritySortOrder
	{
		Priority,
		Distance,
		Furthest,
		Damage,
	}
	
	public enum UnitPathableAreas
	{
		Land,
		Water,
		Air,
		/// <summary>
		/// cMaxCount equals 3, the number of pathable areas above it.
		/// </summary>
		cMaxCount,
	}
}
namespace EVVONEX.Session
{
	// === Enumerations ===
	
	public enum SessionRequiresRestartReason
	{
		None,
		Connection,
		ProtoData,
		Unauthorized,
		SimModified,
		LanguageChange,
	}
}
namespace EVVONEX.UX.RTS
{
	// === Enumerations ===
	public enum HotSpotLocation
	{
		North,
		South,
		East,
		West,
	}
	
	public interface IVisualUxComponentResolver
	{
		/// <summary>
		/// Implementations return a VisualUxComponent for a string key, given a Unity object as
		/// context.
		/// </summary>
		VisualUxComponent GetUxComponent(UnityEngine.Object context, string uxComponentKey);
	}
	
	public enum MusicState
	{
		None,
		Builder,
		ActiveBattle,
		PostBattleVictory,
		PostBattleVictoryShort,
		PostBattleLoss,
		PostBattleLossShort,
		BattleStart,
		BattleStop,
		GameStart,
		Odyssey,
	}
}
