/*
 * Shows a "Connecting" overlay whose trailing dots cycle while a server request is pending, and
 * forces a session restart if the wait runs too long. Show picks a timeout from the loaded
 * networking globals, with a separate value for purchase requests, and stores a delay before
 * anything becomes visible. OnEnable resets the counters and hides both faders. Update then
 * animates the text, checks two timeout sources and fades the panels in once the delay has passed.
 * Hide clears the shown flag and deactivates the object.
 */
using Anvil = EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using System;
using UnityEngine;

public class ConnectingDialog : DialogBase
{
    /// <summary>
    /// Dots currently on the label. Update steps this through 3 → 1 → 2 → 3, so the text shown by
    /// Show with three dots becomes one dot on the first tick.
    /// </summary>
    private int HowManyDots = 3;

    public Canvas Canvas;
    public TMPro.TextMeshProUGUI ConnectingText;

    public BFFader BGFader;
    public BFFader PanelFader;

    private float _timeUntilChangeText;
    private float _secondsWaiting;
    private float _secondsToWait;
    private float _secondsBeforeShow = 0;
    private TimeSpan _timeSpanToWait;

    /// <summary>
    /// Once set, Update returns immediately and nothing here clears it, so the restart handler is
    /// requested only once per component instance.
    /// </summary>
    private bool _restarting;
    /// <summary>
    /// True only after the faders have been told to show, not merely while the object is active.
    /// </summary>
    private bool _showing;



    public class SetupState
    {
        public bool IsIAP;
        public float SecondsBeforeShow = 0f;
    }

    private SetupState _setupState = null;

    public bool Showing { get { return _showing;  } }

    /// <summary>
    /// Keeps the float limit and its TimeSpan copy in step, because Update compares against both
    /// forms.
    /// </summary>
    private float SecondsToWait
    {
        get
        {
            return _secondsToWait;
        }
        set
        {
            _secondsToWait = value;
            _timeSpanToWait = TimeSpan.FromSeconds(value);
        }
    }

    public void Show(SetupState setupState)
    {
        _setupState = setupState;

        if (RTSData.LoadedData != null)
        {
            ProtoNetworkingGlobals networkingInfo = RTSData.ProtoGlobals.Networking;
            // Purchase requests use RequestIAPTimeoutDelay and all other requests use
            // RequestTimeoutDelay; without loaded data the previous limit stays.
            SecondsToWait = _setupState != null && _setupState.IsIAP ? networkingInfo.RequestIAPTimeoutDelay : networkingInfo.RequestTimeoutDelay;
        }

        _secondsBeforeShow = _setupState != null ? _setupState.SecondsBeforeShow : 0;
        ConnectingText.SetText(RTSData.LocString("Connecting") + "...");

        gameObject.SetGameObjectActive(true);
    }

    protected override void OnEnable()
    {
        // A 120-second default limit; elapsed time restarts at zero and both panels start hidden
        // each time the object is enabled.
        SecondsToWait = 120;
        _secondsWaiting = 0;

        BGFader.SetOut();
        PanelFader.SetOut();
    }

    public void Hide()
    {
        _showing = false;

        gameObject.SetGameObjectActive(false);
    }

    protected override void Update()
    {
        if(_restarting)
        {
            return;
        }

        // _timeUntilChangeText starts at 0, so the first Update already changes the dots; after
        // that the dots change every 0.5 seconds.
        _timeUntilChangeText -= Time.deltaTime;
        _secondsWaiting += Time.deltaTime;

        if(_timeUntilChangeText <= 0)
        {
            if (HowManyDots == 3)
            {
                ConnectingText.SetText(RTSData.LocString("Connecting") + ".");
                HowManyDots = 1;
            }
            else if (HowManyDots == 2)
            {
                ConnectingText.SetText(RTSData.LocString("Connecting") + "...");
                HowManyDots = 3;
            }
            else if (HowManyDots == 1)
            {
                ConnectingText.SetText(RTSData.LocString("Connecting") + "..");
                HowManyDots = 2;
            }

            _timeUntilChangeText = 0.5f;
        }

        // The dialog's own elapsed time is checked first. Otherwise, while RequestManager is
        // waiting for an active connection, its own waiting time is compared with the same limit.
        // Either case triggers the restart.
        if(_secondsWaiting > SecondsToWait)
        {
            Anvil.Anvil.HandleSessionRequiresRestart(SessionRequiresRestartReason.Connection);
            _restarting = true;
        }
        else if (RequestManager.IsWaitingForActiveConnection)
        {
            TimeSpan timeSpentWaiting = RequestManager.TimeSpentWaitingForActiveConnection;
            if (timeSpentWaiting >= _timeSpanToWait)
            {
                Anvil.Anvil.HandleSessionRequiresRestart(SessionRequiresRestartReason.Connection);
                _restarting = true;
            }
        }
        else if (_secondsWaiting > _secondsBeforeShow && !_showing)
        {
            BGFader.Show(null, true);
            PanelFader.Show(null, true);

            _showing = true;
        }
    }
    /// <summary>
    /// Empty override, so the exit button does nothing on this dialog.
    /// </summary>
    public override void OnExitButtonClicked() { }
}
