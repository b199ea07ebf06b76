/*
 * Holds a card icon image; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardRewardSquare : MonoBehaviour {
	public Image CardIcon;

	void Start () {
		
	}
	
	void Update () {
		
	}
}
