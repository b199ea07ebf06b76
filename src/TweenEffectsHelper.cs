/*
 * A component whose Start and Update are empty, so attaching it adds no behaviour.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;

public class TweenEffectsHelper : MonoBehaviour
{
    void Start ()
	{

	}

	void Update () {
		
	}
}
