/*
 * Small stat badge that shows a heart icon for HP or healing and a battle icon for damage, with
 * the amount as an integer.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using EVVONEX.Core.Math;

public class MiniInfoObj : MonoBehaviour
{
    public enum Types
    {
        Damage,
        HP,
        Healing
    }

    public TextMeshProUGUI StatText;
    public Image StatImage;

    public Sprite HeartIcon;
    public Sprite BattleIcon;
    
    public void Setup(Types type, FixedPointNumber amt)
    {
        switch (type)
        {
            case (Types.Damage):
                StatImage.sprite = BattleIcon;
                break;
            case (Types.Healing):
            case (Types.HP):
                StatImage.sprite = HeartIcon;
                break;
        }
        // The fixed-point amount is shown through ToInt; other types leave the sprite unchanged.
        StatText.SetText(amt.ToInt().ToString());
    }
}
