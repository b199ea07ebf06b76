using UnityEngine;
using System;
using EVVONEX.Anvil;
using EVVONEX.Stats;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

#if UNITY_EDITOR
#endif
//---------------------------------------------------------------------------//
public class DialogBase : MonoBehaviour 
{
    protected GameObject originalFallthrough;

    protected Camera[] _cameras;
    protected CanvasScaler _canvasScaler;

    public Action OnCloseAction;
    public BFFadeIn Fader;

    #region Dragging Support
    public bool IsDragging { get { return _draggingObject != null; }}

    private Action _onDragStop;
    private RectTransform _draggingObject;
    private RectTransform _draggingRect;
    private bool _dragging;
    private Vector3 _lastDrag;

    private class DropTarget
    {
        public RectTransform RectTransform;
        
        public Action DragEnterCallback;
        public Action DragExitCallback;
        public Action<GameObject> DropCallback;

        public bool Entered;
    }
    #endregion

    [Header("Safe Area Controls")]
    private SafeAreaController _areaController;
    public List<RectTransform> SafeAreaTransforms;
    public bool IgnoreHomeBar = false;

    [Space]
    private Dictionary<RectTransform, DropTarget> _dropTargets;
    
    public bool IsShowing { get; private set; }
    public bool ShownBefore { get; protected set; }

    private bool _started;
    private Action _onDialogStarted;
    public bool HasDataSetup = false;

    protected bool InputEnabled { get; set; }

    protected virtual void Awake()
    {
        ShownBefore = false;
    }

    protected virtual void OnEnable()
    {
        
    }

    protected virtual void OnDisable()
    {
        
    }

    public virtual void OnFocused()
    {
        InputEnabled = true;
    }

    public virtual void OnUnFocused()
    {
        
    }

    protected virtual void Start()
    {
        _started = true;

        if (GetComponent<CanvasScaler>() == null)
        {
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(960.0f, 640.0f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        }

        if (GetComponent<RectMask2D>() == null)
        {
            gameObject.AddComponent<RectMask2D>();
        }

        if (SafeAreaTransforms != null && SafeAreaTransforms.Count > 0)
        {
            _areaController = gameObject.AddComponent<SafeAreaController>();
            _areaController.safeAreaList = SafeAreaTransforms;
            
            _areaController.IgnoreVertical = IgnoreHomeBar;
            _areaController.UpdateSafeArea(IgnoreHomeBar ? UIManager.Instance.ScreenSafeAreaIgnoreVertical : UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
        }
    }

#region Setup stuff

    public virtual void Setup(object state, Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    public virtual void SetupFromData(string type, string data, Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    public void SetZOrder(int zorder)
    {
        var canvas = gameObject.GetComponent<Canvas>();
        if(canvas != null)
        {
            canvas.sortingOrder = zorder;
        }
    }
#endregion
#region Cleanup stuff

    public virtual void Cleanup()
    {
        
    }


#endregion
    
#region Camera control
    public void DisableCameras()
    {
        if (_cameras == null)
        {
            _cameras = gameObject.GetComponentsInChildren<Camera>(true);
        }

        for (int c = 0; c < _cameras.Length; c++)
        {
            _cameras[c].gameObject.SetActive(false);
        }
    }

    public void EnableCameras()
    {
        if (_cameras == null)
        {
            _cameras = gameObject.GetComponentsInChildren<Camera>(true);
        }

        for (int c = 0; c < _cameras.Length; c++)
        {
            _cameras[c].gameObject.SetActive(true);
        }
    }
#endregion

    public virtual string DialogName { get { return gameObject.name.Replace("(Clone)", string.Empty); } }

    public virtual void PreShow(Action callback)
    {
        gameObject.SetActive(true);
        if (_started && callback != null)
        {
            callback();
        }
        else
        {
            _onDialogStarted = callback;
        }

    }

    public virtual void Show()
    {
        if (!_started)
        {
            Debug.LogErrorFormat(this, "Trying to show a dialog ({0}) that hasn't been started yet.", DialogName);
            Start();
        }


        IsShowing = true;
        InputEnabled = true;
        EnableCameras();

        if (this.gameObject.GetComponent<CanvasGroup>() != null)
        {
            this.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
        }

        var autoLayouts = gameObject.GetComponentsInChildren<AutoLayout>(true);
        for (int auto = 0; auto < autoLayouts.Length; auto++)
        {
            autoLayouts[auto].LayoutChildren();
        }

        FadeIn();

        PostShow();

        PublishShowDialogEvent();
    }

    protected void PublishShowDialogEvent(string subSection_ = null)
    {
        if( Anvil.UxManager != null && Anvil.ActiveUX != null && Anvil.ActiveUX.QuestManager != null)
        {
            string name = DialogName;
              
            Anvil.ActiveUX.QuestManager.FireEvent(new EventDescription("uiDialogShown", name, string.Empty, string.Empty));
        }
    }

    public virtual void Hide()
    {
        IsShowing = false;
        InputEnabled = false;
        DisableCameras();

        if (gameObject != null && gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    protected virtual void PostShow()
    {
        ShownBefore = true;
    }

    public virtual void Clicked(GameObject gob)
    {
    }

    public virtual void LongClicked(GameObject gob, bool isPressed)
    {
    }

    public void ShowTooltip(GameObject ObjectToConnectTo, string TitleText, string BodyText, bool isWorld, TextAlignmentOptions alignment= TextAlignmentOptions.Center, bool isSide =  false, Camera worldSpaceUICam = null, bool atExtents = false)
    {
        UIManager.Instance.Tooltip.Show( TitleText, BodyText, ObjectToConnectTo, isWorld, alignment, isSide, worldSpaceUICam, atExtents);
    }

    public void FadeOut(bool hideGameFeed = true)
    {
        gameObject.SetActive(false);
    }

    protected virtual void DoneFading()
    {
            
    }

    public void FadeIn()
    {
        gameObject.SetActive(true);
        if (this.Fader != null)
        {
            Fader.Show(false, -1, DoneFading);
        }
        else
        {
            DoneFading();
        }
    }

    public virtual void OnExitButtonClicked()
    {
        UIManager.Instance.PopDialog(this);
    }

    protected virtual void Update()
    {
        if (this._onDialogStarted != null)
        {
            try
            {
                this._onDialogStarted();
            }
            finally
            {
                this._onDialogStarted = null;
            }
        }

        if (UIManager.Instance != null && UIManager.Instance.DragAndDrop)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _dragging = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (_dragging)
                {
                    _dragging = false;
                }
            }


            if (_draggingObject != null)
            {
                if (_dragging)
                {
                    OnDrag();
                }
                else
                {
                    // We've either released it or mouse-upped off the canvas
                    OnDragEnded();
                }
            }
        }
    }

    private bool OnDrag()
    {
        if (_lastDrag != Input.mousePosition)
        {
            Vector3 worldPosition;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(_draggingRect,
                Input.mousePosition, Camera.current, out worldPosition))
            {
                _draggingObject.position = worldPosition;
                _lastDrag = Input.mousePosition;

                if (_dropTargets != null)
                {
                    var iter = _dropTargets.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        var pair = iter.Current;

                        var target = pair.Value;

                        if (RectTransformUtility.RectangleContainsScreenPoint(pair.Key, _lastDrag))
                        {
                            if (target.DragEnterCallback != null && !target.Entered)
                            {
                                target.DragEnterCallback();
                                target.Entered = true;
                            }
                        }
                        else
                        {
                            if (target.Entered)
                            {
                                if (target.DragExitCallback != null)
                                {
                                    target.DragExitCallback();
                                    target.Entered = false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
        }

        return false;
    }

    public void StartDrag(GameObject obj, Action endDragCallback)
    {
        _draggingObject = obj.GetComponent<RectTransform>();
        _onDragStop = endDragCallback;
        _draggingRect = GetComponent<RectTransform>();

        if (!OnDrag())
        {
            _draggingObject.GetComponent<RectTransform>().position = Input.mousePosition;
        }

        OnDragStarted();
    }

    protected virtual void OnDragEnded()
    {
        if (_onDragStop != null)
        {
            _onDragStop();
        }
        
        if(_dropTargets != null)
        {
            var iter = _dropTargets.GetEnumerator();
            while(iter.MoveNext())
            {
                var pair = iter.Current;

                var target = pair.Value;

                if (RectTransformUtility.RectangleContainsScreenPoint(pair.Key, _lastDrag))
                {
                    if (target.DropCallback != null)
                    {
                        if (target.DragExitCallback != null)
                        {
                            target.DragExitCallback();
                        }
                        
                        target.DropCallback(_draggingObject.gameObject);
                    }
                }

                target.Entered = false;
            }
        }

        _draggingObject = null;
        _onDragStop = null;
        _draggingRect = null;
        _lastDrag = Vector3.zero;
    }

    protected virtual void OnDragStarted()
    {
    }

    public void RegisterDropTarget(GameObject obj, Action<GameObject> dropCallback, Action enterCallback, Action exitCallback)
    {
        if (_dropTargets == null)
        {
            _dropTargets = new Dictionary<RectTransform, DropTarget>(1);
        }

        var rectTransform = obj.GetComponent<RectTransform>();

        if (!_dropTargets.ContainsKey(rectTransform))
        {
            _dropTargets.Add(rectTransform, new DropTarget { RectTransform = rectTransform, DropCallback = dropCallback, DragEnterCallback = enterCallback, DragExitCallback = exitCallback});
        }
    }
    
    
    //---------------------------------------------------------------------------//
    public virtual void FireDialogOpenStats()
    {
        if (!IsDialogToTrack())
            return;
        
        // current button source for dialog open, if any
        string buttonSource = UIManager.Instance.ButtonSource;

        StatsTracking.LogBFEMarketUI(buttonSource, GetDialogTargetName() + "_" + StatsTracking.UIAction.open.ToString(), GetDialogTargetName());
    }

    //---------------------------------------------------------------------------//
    public virtual void FireDialogCloseStats(StatsTracking.UIAction action = StatsTracking.UIAction.exit)
    {
        if (!IsDialogToTrack())
            return;

        string parentDialogType = "none";
        // current button source for dialog open, if any
        string buttonSource = UIManager.Instance.ButtonSource;

        int index = (UIManager.Instance.DialogStackCount <= 0) ? 0 : UIManager.Instance.DialogStackCount - 1;
        if (index < 0 || index >= UIManager.Instance.DialogStack.Count)
            return;
        UIManager.DialogStackInfo parentDialogStackInfo = UIManager.Instance.DialogStack[index];
        if (parentDialogStackInfo != null)
        {
            if (parentDialogStackInfo.dialog == null)
                parentDialogType = parentDialogStackInfo.dialogType.Name;
            else
                parentDialogType = parentDialogStackInfo.dialog.GetDialogTargetName();
        }

        StatsTracking.LogBFEMarketUI(buttonSource, GetDialogTargetName() + "_" + action.ToString(), parentDialogType);
    }

    public static void FireDialogCloseStatsFromDialogRequest(StatsTracking.UIAction action = StatsTracking.UIAction.exit)
    {
        string parentDialogType = "none";
        // current button source for dialog open, if any
        string buttonSource = UIManager.Instance.ButtonSource;

        int index = (UIManager.Instance.DialogStackCount <= 0) ? 0 : UIManager.Instance.DialogStackCount - 1;
        if (index < 0 || index >= UIManager.Instance.DialogStack.Count)
            return;
        UIManager.DialogStackInfo parentDialogStackInfo = UIManager.Instance.DialogStack[index];
        if (parentDialogStackInfo != null)
        {
            if (!IsDialogToTrackStatic(parentDialogStackInfo.dialogType.Name))
                return;

            if (parentDialogStackInfo.dialog == null)
                parentDialogType = parentDialogStackInfo.dialogType.Name;
            else
                parentDialogType = parentDialogStackInfo.dialog.GetDialogTargetName();
        }

        StatsTracking.LogBFEMarketUI(buttonSource, action.ToString(), parentDialogType);
    }

    public virtual string GetDialogTargetName()
    {
        return DialogName;
    }

    protected virtual bool IsDialogToTrack(bool forceTrack = false)
    {
        if(GetType() == typeof(ConnectingDialog))
            return false;

        if (forceTrack)
            return true;

        if (RTSData.ProtoGlobals == null || RTSData.ProtoGlobals.DialogUIToTrack == null || UIManager.Instance == null)
            return false;
            
        // compare the current type for the dialog  to the ones that we need to track to check if 
        // it exists in the tracking list
        List<string> DialogList = RTSData.ProtoGlobals.DialogUIToTrack;
        foreach(UIManager.DialogStackInfo currDialog in UIManager.Instance.DialogStack)
        {
            if (DialogList.Contains(currDialog.dialogType.Name))
                return true;
        }
        return false;
    }

    protected static bool IsDialogToTrackStatic(string currDialogType)
    {
        // compare the current type for the dialog  to the ones that we need to track to check if 
        // it exists in the tracking list
        List<string> DialogList = RTSData.ProtoGlobals.DialogUIToTrack;
        if (DialogList.Contains(currDialogType))
            return true;
        return false;
    }
}
