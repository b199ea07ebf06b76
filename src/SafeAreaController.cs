/*
 * Fits UI RectTransforms to the device safe area by turning the pixel rectangle from UIManager
 * into normalized anchors. The update runs at the lifecycle point chosen in updateTiming, or with
 * the default never only when UpdateSafeArea is called from outside; listed targets that carry
 * their own controller recompute from their own settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class SafeAreaController : MonoBehaviour {
	
    public bool IgnoreVertical;
	public List<RectTransform> safeAreaList;
	public eAreaUpdateTiming updateTiming = eAreaUpdateTiming.never;

	private Vector2 saAnchorMin;
	private Vector2 saAnchorMax;

	/// <summary>
	/// Anchors are the rect edges divided by the screen size: a full-width safe area at y=100 with
	/// height 2200 on a 1080x2400 screen gives anchorMin (0, 0.042) and anchorMax (1, 0.958).
	/// </summary>
	public void UpdateSafeArea(Rect _safeArea, Vector2 _screen)
	{
		saAnchorMin.x = _safeArea.x/_screen.x;
		saAnchorMin.y = _safeArea.y/_screen.y;
		saAnchorMax.x = (_safeArea.x+_safeArea.width)/_screen.x;
		saAnchorMax.y = (_safeArea.y+_safeArea.height)/_screen.y;

		foreach (RectTransform rt in safeAreaList)
		{
			SafeAreaController vssc = rt.GetComponent<SafeAreaController>();
			if(vssc == null)
			{
				rt.anchorMin = saAnchorMin;
				rt.anchorMax = saAnchorMax;   
			}
			else
			{
				// A target with its own controller uses its own IgnoreVertical choice instead of
				// the rect passed in here.
				vssc.UpdateSafeArea();
			}
		}

		RectTransform rtselfCheck = this.GetComponent<RectTransform>();
		// With no listed targets, the controller's own RectTransform receives the anchors instead.
		if (safeAreaList == null || safeAreaList.Count < 1)
		{
			if(rtselfCheck != null)
			{
				rtselfCheck.anchorMin = saAnchorMin;
				rtselfCheck.anchorMax = saAnchorMax;   
			}
		}
	}

	private void UpdateSafeArea()
	{
		UpdateSafeArea(IgnoreVertical ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
	}

	// Use this for initialization
	void Awake () {
		if(updateTiming == eAreaUpdateTiming.onAwake)
		{
			UpdateSafeArea(IgnoreVertical ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
		}
	}
	
	void Start () {
		if(updateTiming == eAreaUpdateTiming.onStart)
		{
			UpdateSafeArea(IgnoreVertical ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
		}
	}

	// Update is called once per frame
	void Update () {
		if(updateTiming == eAreaUpdateTiming.onUpdate)
		{
			UpdateSafeArea(IgnoreVertical ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
		}
	}

	void FixedUpdate () {
		if(updateTiming == eAreaUpdateTiming.onFixedUpdate)
		{
			UpdateSafeArea(IgnoreVertical ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
		}
	}
}
