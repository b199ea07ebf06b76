/*
 * Hides its GameObject in Awake by deactivating it.
 */
using UnityEngine;

public class FX_Hide_On_Play : MonoBehaviour
{
	void Awake ()
	{
		gameObject.SetActive(false);
	}
}
