/*
 * Destroys its GameObject lifespan seconds after start, plus 0.1 seconds.
 */
using UnityEngine;

public class FX_Lifespan : MonoBehaviour
{
	public float lifespan;

	void Start ()
	{
		Destroy(gameObject, lifespan + 0.10f);
	}
}
