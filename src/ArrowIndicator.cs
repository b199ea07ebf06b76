/*
 * Shows one animated arrow that points at a UI element or, when the target has no RectTransform,
 * at a world object projected through the terrain camera. AddArrowIndicator returns early if an
 * arrow under the ArrowIndicators canvas already targets the object. Otherwise it fades out every
 * existing arrow, loads the arrow asset asynchronously and configures the new instance in the load
 * callback. Each frame, Update decides whether the arrow fades in or out from the awaited dialog,
 * the build-mode selection and whether the target is active, then repositions it. The static
 * lookup and removal helpers find arrows by searching canvas children, and
 * QuestToResetOnNonarrowedClick is shared by all arrows.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ArrowIndicator: MonoBehaviour {
  
  private RectTransform mRectTransform;
  GameObject mTarget;

  Vector3 mOffset;
  bool mDeleting;
  bool mIs3d = false;
  bool mVisible = false;
  bool isShowMe = false;

  private string mWaitForDialog = String.Empty;
  private string mSelectedObject = String.Empty;

  /// <summary>
  /// Starts fully transparent, so the arrow only becomes visible through a later CrossFadeAlpha.
  /// </summary>
  void Start() {
    Image img = GetComponentInChildren<Image>();
    if(img != null) {
      img.canvasRenderer.SetAlpha(0.0f);
    }
  }

  /// <summary>
  /// Walks up from the target through its parents and stops at the first DialogBase; returns
  /// "unknown" if there is no target or no such ancestor.
  /// </summary>
  public string GetParentDialogName() {
    string parentDialogName = "unknown";
    if(mTarget == null) {
      return parentDialogName;
    }

    DialogBase parent = null;
    for (Transform t = mTarget.transform; t != null && parent == null; t = t.parent) {
      parent = t.gameObject.GetComponent<DialogBase>();
    }

    if(parent != null) {
      parentDialogName = parent.DialogName;
    }
    return parentDialogName;
  }

  void Update() {
    if(mTarget != null) {
      bool show = true;
      // Once the top dialog's name contains the awaited text, the field is nulled, so later frames
      // skip this check for good.
      if(!String.IsNullOrEmpty(mWaitForDialog)) {
        if(UIManager.Instance.TopDialog != null && UIManager.Instance.TopDialog.name.Contains(mWaitForDialog)) {
          show = true;
          mWaitForDialog = null;
        }
        else {
          show = false;
        }
      }

      // The selection filter only applies while the active UX is RTSBuildModeUX; under any other
      // UX, show keeps its earlier value.
      if (!String.IsNullOrEmpty(mSelectedObject)) {
        var ux = Anvil.ActiveUX as RTSBuildModeUX;
        if (ux != null) {

          if (ux.mSelectedObject == null)
          {
            show = false;
          }
          else if (ux.mSelectedObject.Proto.Name.Contains(mSelectedObject)) {
            show = true;
          }
          else {
            show = false;
          }
        }
      }

      // Verify that we're not currently on a different dialog
      if (mTarget != null && mTarget.activeInHierarchy == false) {
        show = false;
      }
      
      // mVisible only flips when an Image exists, so without one the fade-in is retried every
      // frame.
      if(show && !mVisible) {
        Image img = GetComponentInChildren<Image>();
        if(img != null) {
          img.CrossFadeAlpha(1.0f, 0.5f, false);
          mVisible = true;
        }
      }
      else if(!show && mVisible) {
        Image img = GetComponentInChildren<Image>();
        // With isShowMe set, hiding removes the arrow outright, fading out and destroying every
        // arrow on this target, instead of merely fading it.
        if (isShowMe==false && img != null) {
          img.CrossFadeAlpha(0.0f, 0.5f, false);
          mVisible = false;
        }
        else {
          RemoveArrowIndicator(mTarget);
        }
      }

      // 3D arrows sit 70 units above the target's projection through the terrain's active camera
      // and ignore mOffset; 2D arrows follow the target's position plus mOffset.
      if(mIs3d) {
        BuilderTerrain terrain = Anvil.ActiveUX.TerrainVisual;
        if(terrain != null && mTarget != null && transform != null) {
          Vector3 pos = UIHelpers.PositionOffsetFromGameObject(terrain.ActiveCamera, mTarget, transform, new Vector3(0.0f, 70.0f));
          mRectTransform.position = pos;
        }
      }
      else
      {
        // Position
        gameObject.transform.position = mTarget.transform.position + mOffset;
      }
    }
  }
  
  public static void AddArrowIndicator(GameObject target, float angle, Vector3 offset = default(Vector3), 
    string waitForDialog = "", string selectedObject = "", bool isShowMe = false, ProtoQuest resetQuestOnOther=null, string assetName = "") {
    // The instance only exists once the asset load callback runs, so this duplicate check and
    // DoesObjectHaveArrow do not see an arrow that is still loading.
    Canvas canvas = UIManager.Instance.ArrowIndicators;
    // check to see if it already exists
    ArrowIndicator[] indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>( true );
    foreach ( ArrowIndicator arrowIndicator in indicators ) {
      if ( arrowIndicator.mTarget == target ) {
        return;
      }
    }

    RemoveAllArrowIndicators();

    // A target without a RectTransform is treated as a world object and positioned in 3D.
    bool is3d = target.GetComponent<RectTransform>() == null ? true : false;

    // Must come after RemoveAllArrowIndicators, because each FadeOut it triggers clears this
    // shared quest.
    ArrowIndicator.QuestToResetOnNonarrowedClick = resetQuestOnOther;
    bool initialUpdate = true;
    // Only a custom asset gets the immediate Update at the end, which settles visibility and
    // position at creation.
    if(string.IsNullOrEmpty(assetName)) {
      assetName = "UI/Widgets/ArrowIndicator";
      initialUpdate = false;
    }
    UxManager.DefaultAssetCache.LoadAsset<GameObject>(assetName, UIManager.Instance, (asset) => {
      if(target != null && asset != null) {
        GameObject obj = Instantiate(asset) as GameObject;
        obj.transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
        obj.transform.position = target.transform.position;

        ArrowIndicator ind = obj.GetComponent<ArrowIndicator>();
        ind.mTarget = target;
        ind.mRectTransform = ind.GetComponent<RectTransform>();
        ind.mOffset = offset;
        ind.mIs3d = is3d;
        ind.mWaitForDialog = waitForDialog;
        ind.mSelectedObject = selectedObject;
        ind.isShowMe = isShowMe;

        // With no dialog to wait for, the arrow fades in at once; otherwise Update fades it in
        // once that dialog is on top.
        if(String.IsNullOrEmpty(ind.mWaitForDialog)) {
          Image img = ind.GetComponentInChildren<Image>();
          if(img != null) {
            img.CrossFadeAlpha(1.0f, 0.5f, false);
          }
        }
        
        // Arrows go under the top dialog when its canvas renders in ScreenSpaceCamera, taking the
        // target's local scale; otherwise they go under the shared canvas. This is why removal
        // searches both places.
        if(UIManager.Instance.TopDialog != null && UIManager.Instance.TopDialog.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceCamera) {
          ind.transform.SetParent(UIManager.Instance.TopDialog.transform, false);
          ind.transform.localScale = target.transform.localScale;
        }
        else{
          ind.transform.SetParent(canvas.transform, false);
        }

        Canvas targetCanvas = target.GetComponentInParent<Canvas>();
        if (targetCanvas != null)
        {
          // Puts the shared canvas one sort order above the target's canvas so the arrow draws on
          // top, even when the arrow was parented to the top dialog.
          canvas.sortingOrder = targetCanvas.sortingOrder + 1;
        }


        var topDialogAsCampaign = UIManager.Instance.GetTopDialog<CampaignMenu>();
        if (topDialogAsCampaign != null)
        {
          var scrollRect = topDialogAsCampaign.CampaignScrollRect;
          if (scrollRect != null && ind.mTarget.transform.parent != null)
          {
            int siblingIndex = ind.mTarget.transform.GetSiblingIndex();
            int totalSiblings = ind.mTarget.transform.parent.transform.childCount;
            // For example, sibling index 2 of 5 children gives (2+1)/5 = 0.6, and the last child
            // gives 1.0; the scroll view is then tweened there over one second.
            float newPosition = (float)(siblingIndex+1) / (float)totalSiblings;

            LeanTween.value(scrollRect.gameObject, scrollRect.horizontalNormalizedPosition, newPosition, 1.0f)
              .setEase(LeanTweenType.easeInOutCirc)
              .setOnUpdate((float v) => { scrollRect.horizontalNormalizedPosition = v; });
          }
        }
        

        if(initialUpdate) {
          ind.Update();
        }
      }
    });
  }
  
  /// <summary>
  /// mDeleting makes repeated calls harmless. With an Image, the arrow fades over 0.5s and is
  /// destroyed after 1s; without one, it is destroyed immediately.
  /// </summary>
  void FadeOut() {
    if (mDeleting) {
      return;
    }
    mDeleting = true;
    Image img = GetComponentInChildren<Image>();
    if(img != null) {
      img.CrossFadeAlpha(0.0f, 0.5f, false);
      LeanTween.delayedCall(1.0f, (obj) => Destroy(gameObject));
    }
    else{
      Destroy(gameObject);
    }

    ArrowIndicator.QuestToResetOnNonarrowedClick = null;
  }
  
  /// <summary>
  /// Matches an arrow aimed at the object itself or at one of its direct children, searching only
  /// the shared canvas and not the top dialog.
  /// </summary>
  public static bool DoesObjectHaveArrow( GameObject target ) {
    Canvas canvas = UIManager.Instance.ArrowIndicators;
    if( canvas == null || canvas.gameObject == null ) {
      return false;
    }

    ArrowIndicator[] indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
    if( indicators == null ) {
      return false;
    }

    foreach ( ArrowIndicator arrowIndicator in indicators ) {
      if ( arrowIndicator == null || arrowIndicator.mTarget == null || arrowIndicator.mTarget.transform == null ) {
        continue;
      }
      if ( arrowIndicator.mTarget == target ) {
        return true;
      }

      if (arrowIndicator.mTarget.transform.parent != null && arrowIndicator.mTarget.transform.parent.gameObject == target) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Compares each arrow's parent dialog name, so passing "unknown" matches arrows whose target has
  /// no DialogBase ancestor.
  /// </summary>
  public static bool DoesObjectHaveSameParentDialog(string dialogName) {
    Canvas canvas = UIManager.Instance.ArrowIndicators;
    if (canvas == null || canvas.gameObject == null) {
      return false;
    }

    ArrowIndicator[] indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
    if (indicators == null) {
      return false;
    }

    foreach (ArrowIndicator arrowIndicator in indicators) {
      if (arrowIndicator == null || arrowIndicator.mTarget == null || arrowIndicator.mTarget.transform == null) {
        continue;
      }
      var parentName = arrowIndicator.GetParentDialogName();
      if (parentName == dialogName) {
        return true;
      }
    }
    
    return false;
  }

  /// <summary>
  /// Searches the shared canvas and then the top dialog's canvas, including inactive objects; an
  /// arrow found twice is faded only once, thanks to FadeOut's guard.
  /// </summary>
  public static void RemoveArrowIndicator( GameObject target ) {
    Canvas canvas = UIManager.Instance.ArrowIndicators;
    ArrowIndicator[] indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
    foreach ( ArrowIndicator arrowIndicator in indicators ) {
      if ( arrowIndicator.mTarget == target ) {
        arrowIndicator.FadeOut();
      }
    }

    if(UIManager.Instance.TopDialog != null) {
      canvas = UIManager.Instance.TopDialog.GetComponent<Canvas>();
      indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
      foreach( ArrowIndicator arrowIndicator in indicators ) {
        if( arrowIndicator.mTarget == target ) {
          arrowIndicator.FadeOut();
        }
      }
    }
  }

  /// <summary>
  /// Fades out every arrow in both places regardless of target, and clears the shared quest as a
  /// side effect.
  /// </summary>
  public static void RemoveAllArrowIndicators() {
    Canvas canvas = UIManager.Instance.ArrowIndicators;
    ArrowIndicator[] indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
    foreach ( ArrowIndicator arrowIndicator in indicators ) {
      arrowIndicator.FadeOut();
    }

    if(UIManager.Instance.TopDialog != null) {
      canvas = UIManager.Instance.TopDialog.GetComponent<Canvas>();
      indicators = canvas.gameObject.GetComponentsInChildren<ArrowIndicator>(true);
      foreach( ArrowIndicator arrowIndicator in indicators ) {
        arrowIndicator.FadeOut();
      }
    }
  }

  /// <summary>
  /// Assigned, possibly to null, on each AddArrowIndicator call and reset to null whenever any
  /// arrow starts fading out.
  /// </summary>
  public static ProtoQuest QuestToResetOnNonarrowedClick = null;
}
