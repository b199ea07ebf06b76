using System;
using UnityEngine;
using TMPro;

/// <summary>
/// The little count badge on a button: shown with the count while it is above zero, hidden at zero.
/// It can follow a bindable value, and mark its count as fresh (new, unseen things).
/// </summary>
public class NotificationPip : MonoBehaviour
{
    public TextMeshProUGUI Text;

    /// <summary>Shown while the count stands for fresh things.</summary>
    public GameObject FreshIndicator;

    private Action mUnsubscribe;

    /// <summary>
    /// Shows the count, or hides the pip when there is nothing to notify.
    /// </summary>
    public void UpdateNotification(int count)
    {
        if (Text != null)
        {
            Text.SetText(count.ToString());
        }
        gameObject.SetActive(count > 0);
    }

    public void SetFresh(bool fresh)
    {
        if (FreshIndicator != null)
        {
            FreshIndicator.SetActive(fresh);
        }
    }

    /// <summary>
    /// Follows the bindable from now on (and drops the one followed before); shows its value at once.
    /// </summary>
    public void Subscribe<T>(BFBindable<T> bindable)
    {
        Unsubscribe();
        Action<T> response = value => UpdateNotification(Convert.ToInt32(value));
        bindable.Subscribe(response);
        mUnsubscribe = () => bindable.Unsubscribe(response);
        response(bindable.Value);
    }

    private void Unsubscribe()
    {
        if (mUnsubscribe != null)
        {
            mUnsubscribe();
            mUnsubscribe = null;
        }
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }
}
