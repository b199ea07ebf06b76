/*
 * Shows a shared tooltip with the stored title and subtitle while the pointer is held down on this
 * object, and hides it on release or when the object is destroyed. Setup must be called before any
 * press, because OnPointerDown reads the stored state. The _showing flag allows one Show per press
 * and lets Hide run only after a Show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class BFTooltip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public class SetupState
    {
        public string Title;
        public string Subtitle;
    }

    private SetupState _setupState = null;
    private bool _showing = false;

    public void Setup(SetupState state)
    {
        _setupState = state;
    }

    #region IHandler Handling

    public void OnPointerDown(PointerEventData eventData)
    {
        // The tooltip uses the top dialog canvas's world camera, so a press shows nothing when no
        // dialog is open or that dialog has no Canvas.
        if (_showing || UIManager.Instance.TopDialog == null) return;

        var canvas = UIManager.Instance.TopDialog.GetComponent<Canvas>();
        if (canvas == null) return;

        var camera = canvas.worldCamera;

        UIManager.Instance.Tooltip.Show(_setupState.Title, _setupState.Subtitle, gameObject, false, 
            TextAlignmentOptions.Center, false, camera);

        _showing = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_showing) return;

        UIManager.Instance.Tooltip.Hide();
        _showing = false;
    }

    public void OnDrag(PointerEventData eventData)
    {}

    public void OnDestroy()
    {
        if (!_showing) return;

        UIManager.Instance.Tooltip.Hide();
    }

    #endregion
}
