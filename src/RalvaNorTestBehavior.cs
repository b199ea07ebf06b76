/*
 * While Play is set and an audio controller exists, plays a composite impact sound at this object
 * every PulseFrq seconds, starting immediately.
 */
using UnityEngine;

public class RalvaNorTestBehavior : MonoBehaviour {
	public bool Play = false;
	public float NextPulse = 0;
	public const float PulseFrq = 3;

	void Start ()
	{}
	

	void Update ()
	{
		if (Play && SingletonMonoBehaviour<AudioController>.DoesInstanceExist() != null)
		{
			NextPulse -= Time.deltaTime;
			if (NextPulse <= 0)
			{	
				BFAudioManager.PlayCompositeSound("impact_bodyfall", gameObject.transform);
				NextPulse = PulseFrq;
			}		
		}
	}
}
