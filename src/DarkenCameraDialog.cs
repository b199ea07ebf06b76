/*
 * Setup only runs the callback right away, while Show moves the camera to the scene root, makes
 * this dialog's canvas render through it at sorting order -2, and fades in the dark background.
 */
using UnityEngine;

public class DarkenCameraDialog : DialogBase
{
    public Camera Camera;
    public BFFader DarkBG;

    public override void Setup(object setupData, System.Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    public override void Show()
    {
        base.Show();
        Camera.transform.SetParent(null);
        Camera.transform.SetAsLastSibling();
        Canvas canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera;
        canvas.sortingOrder = -2;
        this.DarkBG.Show();
    }
}
