/*
 * Spins a RectTransform about Z at RotateSpeed degrees per second on unscaled time, so it keeps
 * turning at timeScale 0.
 */
using UnityEngine;

public class FX_RotateRect : MonoBehaviour
{
    public float RotateSpeed;
    private RectTransform _Rect;
    
    void OnEnable()
    {
        _Rect = (RectTransform)gameObject.transform;
    }
    
	void Update()
	{
        if(_Rect == null)
            return;

		_Rect.Rotate(new Vector3(0, 0, RotateSpeed * Time.unscaledDeltaTime));
	}
}
