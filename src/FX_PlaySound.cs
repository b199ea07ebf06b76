/*
 * Plays a named sound after delay seconds, either plainly or as a composite sound at this object's
 * position; an empty name plays nothing.
 */
using UnityEngine;

public class FX_PlaySound : MonoBehaviour
{
	public enum Play { sound, soundBattle }
	public Play play;

	[Tooltip("Name of sound")]
	public string sound;
	[Range(0.0f, 5.0f)]
	public float delay;

	private float time;
	private Vector3 position;

	private void Start()
	{
		if (string.IsNullOrEmpty(sound))
		{
			return;
		}

		switch (play)
		{
			case Play.sound:
				
				LeanTween.delayedCall(delay, PlaySound);
	
				break;
			case Play.soundBattle:

				if (transform == null)
				{
					position = Vector3.zero;
				}
				
				// The position is captured at Start, so any movement during the delay is ignored.
				position = transform.position;
	
				LeanTween.delayedCall(delay, PlaySoundBattle);
	
				break;
		}
	}

	void PlaySound()
	{
		BFAudioManager.PlaySound(sound);
	}

	void PlaySoundBattle()
	{
		BFAudioManager.PlayCompositeSound(sound, position);
	}
}
