/*
 * Activates one random entry of fx, with its index picked in Awake from 0 to Count-1.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_Activate_Random : MonoBehaviour
{
	public List<GameObject> fx;
	private int rnd;

	private void Awake()
	{
		rnd = Random.Range(0, fx.Count);
	}
	
	private void Start()
	{
		if (fx[rnd] != null)
        {
			fx[rnd].SetActive(true);
		}
	}
}
