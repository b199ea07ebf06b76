/*
 * Shows an icon with one or two plus marks. Setup sets the icon and gives both marks the positive
 * or negative sprite; the second mark is visible only when doublePlus is true.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Core.Localization;

public class DamageIndicator : MonoBehaviour
{
	public Image Icon;
	public Image Plus;
	public Image DoublePlus;
    public Sprite  Positive;
    public Sprite Negative;

    #region Event Handlers
    
    public void Setup(string icon, bool positive, bool doublePlus  )
	{
		Icon.sprite = UIManager.GetUISpriteByName( icon );

        Plus.sprite = positive == true ? Positive : Negative;
        DoublePlus.sprite = positive == true ? Positive : Negative;
        DoublePlus.gameObject.SetActive( doublePlus );
    }
    


    #endregion Event Handlers


    #region MonoBehaviour

    void Start ()
	{
		
	}
	
	void Update ()
	{
		
	}

    #endregion MonoBehaviour
}
