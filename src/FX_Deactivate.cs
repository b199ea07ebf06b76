/*
 * Deactivates its GameObject time seconds after each enable, through Invoke.
 */
using UnityEngine;

public class FX_Deactivate : MonoBehaviour
{
	[Tooltip("Time in seconds")]
	public float time;

	private void OnEnable()
	{
		Invoke("Deactivate", time);
	}
	
	void Deactivate()
	{
		gameObject.SetActive(false);
	}
}
