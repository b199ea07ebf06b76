using UnityEngine;

/// <summary>Animator helpers shared by the game's behaviours.</summary>
public static class BFAnimatorUtils
{
	/// <summary>The id the Animator uses for a parameter or state name.</summary>
	public static int StringToHash(string name)
	{
		return Animator.StringToHash(name);
	}
}
