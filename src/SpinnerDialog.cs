/*
 * Shows a dialog whose optional string state becomes the title, while an icon spins every frame
 * about its Z axis at SpinRate degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class SpinnerDialog : DialogBase 
{
    public TextMeshProUGUI Title;
    public Image Background;
    public Image SpinnerIcon;
    public float SpinRate;

    private Vector3 rotateValue = new Vector3();

    protected override void Start () 
    {
        base.Start ();
    }

    public override void Setup(object state, Action callback)
    {
        // The base setup gets null rather than the state, so the title string is applied only
        // here.
        base.Setup(null, callback);

        var title = state as string;
        if(title != null)
        {
            Title.SetText(title);
        }
    }

    protected override void Update () 
    {
        base.Update ();

        rotateValue.Set(0f, 0f, Time.deltaTime * SpinRate);
        SpinnerIcon.rectTransform.Rotate(rotateValue);
    }

    public override void Show() 
    {
        base.Show();

    }
}
