/*
 * Starts a local-position tween to moveTo over time with easeType when the object starts.
 */
using UnityEngine;

public class FX_Translate : MonoBehaviour
{
    public Vector3 moveTo;
    public float time;
    public LeanTweenType easeType;
    
    void Start()
    {
        LTDescr descr = LeanTween.moveLocal(gameObject, moveTo, time);
        descr.setEase(easeType);
    }
}
