/*
 * Relays animation event calls, which Unity matches by method name, to C# events that listeners
 * subscribe to; UpgradeStarPlaced does nothing.
 */
using System;
using UnityEngine;

public class UpgradeCardAnimEvents : MonoBehaviour
{
    public PlayableCard UpgradeCard;

    /// <summary>
    /// Both events carry no arguments, and raising one does nothing when no listener is subscribed.
    /// </summary>
    public event Action onUpgradeAnimComplete;
    public event Action onStartShowingStatPanels;

    private void UpgradeStarPlaced()
    {

    }

    private void StartShowingStatPanels()
    {
        if (onStartShowingStatPanels != null)
        {
            onStartShowingStatPanels();
        }
    }

    private void UpgradeAnimComplete()
    {
        if (onUpgradeAnimComplete != null)
        {
            onUpgradeAnimComplete();
        }
    }
}
