/*
 * Holds references to two text labels, Name and Currency, for a row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class TopGuildMemberItem : MonoBehaviour 
{
	public TextMeshProUGUI Name;
	public TextMeshProUGUI Currency;
}
