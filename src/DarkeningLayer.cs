/*
 * Darkens the UI and places a copy of one target object above the dark image, so that only the
 * copy looks lit and can be clicked. HighlightItem, which is static and acts on
 * UIManager.Instance.DarkeningLayer, and Highlight both create the clone and store the target in
 * mTarget and the clone in HighlightedObject. LateUpdate then copies the target's size, scale,
 * position and rotation onto the clone every frame, and tears it down once the target is inactive
 * or gone. Unhighlight and UnhighlightLayer destroy the clone and switch off input. While
 * HighlightedObject is set, neither highlight entry point creates a second clone.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DarkeningLayer : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    /// <summary>
    /// The object being mirrored; it is cleared once it becomes inactive.
    /// </summary>
    public GameObject mTarget;
    /// <summary>
    /// The clone. While it is non-null, a highlight is active and no new one can start.
    /// </summary>
    public GameObject HighlightedObject;
    public Image image;
    
    private void Start()
    {
    }

    private void LateUpdate()
    {
        // The layer's own CanvasGroup. Its interactable flag serves as the sign that darkening is
        // on, so the switch-off below runs only once.
        var cg = GetComponent<CanvasGroup>();
        if (HighlightedObject == null)
        {
            if (cg.interactable)
            {
                image.color = new Color(0, 0, 0, 0);

                // The parent's group is turned off as well, because HighlightItem turns it on.
                transform.parent.GetComponent<CanvasGroup>().interactable = false;
                transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;

                cg.interactable = false;
                cg.blocksRaycasts = false;
            }
        }
        else
        {
            bool darkeningLayerIsNeeded = true;

            if (mTarget != null)
            {
                // Clearing mTarget sends later frames straight into the branch that marks
                // darkening as not needed.
                if(!mTarget.activeInHierarchy)
                {
                    darkeningLayerIsNeeded = false;
                    mTarget = null;
                }
                else
                {
                    HighlightedObject.GetComponent<RectTransform>().sizeDelta = mTarget.GetComponent<RectTransform>().sizeDelta;
                    // Copies child scales before the root scale is set, so animated children stay
                    // in step.
                    MatchScale(HighlightedObject.transform, mTarget.transform);
                    // Dividing the target's world scale by the layer's world scale gives the
                    // clone, which is a child of the layer, the same world size as the target. For
                    // example, a target lossy scale of 2 under a layer lossy scale of 0.5 gives a
                    // local scale of 4.
                    HighlightedObject.transform.localScale = new Vector3(mTarget.transform.lossyScale.x/transform.lossyScale.x, mTarget.transform.lossyScale.y/transform.lossyScale.y, mTarget.transform.lossyScale.z/transform.lossyScale.z);
                    HighlightedObject.transform.position = mTarget.transform.position;
                    HighlightedObject.transform.rotation = mTarget.transform.rotation;
                }
            }
            else
            {
                darkeningLayerIsNeeded = false;
            }

            // Reparenting happens every frame, so the layer keeps following whichever dialog is
            // currently on top.
            if (UIManager.Instance.TopDialog != null && UIManager.Instance.TopDialog.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceCamera)
            {
                UIManager.Instance.DarkeningLayer.transform.SetParent(UIManager.Instance.TopDialog.transform, false);
            }
            else
            {
                UIManager.Instance.DarkeningLayer.transform.SetParent(UIManager.Instance.ArrowIndicators.transform, false);
                // Teardown happens only on this branch. While the top dialog renders in
                // screen-space-camera mode, a clone whose target is gone stays until a later frame
                // without such a dialog, or until Unhighlight is called.
                if (!darkeningLayerIsNeeded)
                {
                    image.color = new Color(0, 0, 0, 0);

                    transform.parent.GetComponent<CanvasGroup>().interactable = false;
                    transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;

                    cg.interactable = false;
                    cg.blocksRaycasts = false;

                    if (HighlightedObject != null)
                    {
                        Destroy(HighlightedObject);
                        HighlightedObject = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike UnhighlightLayer, this also deactivates the layer's GameObject; HighlightItem
    /// activates it again.
    /// </summary>
    public static void Unhighlight()
    {
        UIManager.Instance.DarkeningLayer.image.color = new Color(0, 0, 0, 0);
        UIManager.Instance.DarkeningLayer.gameObject.SetActive(false);

        if (UIManager.Instance.DarkeningLayer.HighlightedObject != null)
        {
            Destroy(UIManager.Instance.DarkeningLayer.HighlightedObject);
            UIManager.Instance.DarkeningLayer.HighlightedObject = null;
        }

        UIManager.Instance.DarkeningLayer.transform.SetParent(UIManager.Instance.ArrowIndicators.transform, false);
        
        UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().interactable = false;
        UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().interactable = false;
        UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    /// <summary>
    /// Copies localScale down the hierarchy by child index, so the clone needs the same children in
    /// the same order. If the clone has fewer children, GetChild throws.
    /// </summary>
    public static void MatchScale(Transform clone, Transform target)
    {
        clone.localScale = target.localScale;

        for (int i = 0; i < target.childCount; i++)
        {
            MatchScale(clone.GetChild(i), target.GetChild(i));
        }
    }

    public static void HighlightItem(GameObject target, float DarkenValue = 0.5f, string waitForDialog = "", string selectedObject = "")
    {
        if (target != null && UIManager.Instance.DarkeningLayer.HighlightedObject == null)
        {
            // Fades the dark image to DarkenValue alpha over 0.25 seconds; the default of 0.5
            // darkens the screen halfway.
            LeanTween.alpha(UIManager.Instance.DarkeningLayer.image.GetComponent<RectTransform>(), DarkenValue, 0.25f);
            UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().interactable = true;
            UIManager.Instance.DarkeningLayer.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = true;
            UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().interactable = true;
            UIManager.Instance.DarkeningLayer.GetComponent<CanvasGroup>().blocksRaycasts = true;

            UIManager.Instance.DarkeningLayer.gameObject.SetActive(true);
            GameObject clone = GameObject.Instantiate(target, UIManager.Instance.DarkeningLayer.transform, true);
            // MatchScale also sets the root's localScale to the target's local value, so it has to
            // run before the next lines replace that with the world-scale ratio.
            MatchScale(clone.transform, target.transform);
            clone.GetComponent<RectTransform>().sizeDelta = target.GetComponent<RectTransform>().sizeDelta;
            clone.transform.localScale = new Vector3(target.transform.lossyScale.x/UIManager.Instance.DarkeningLayer.transform.lossyScale.x, target.transform.lossyScale.y/UIManager.Instance.DarkeningLayer.transform.lossyScale.y, target.transform.lossyScale.z/UIManager.Instance.DarkeningLayer.transform.lossyScale.z);
            clone.transform.position = target.transform.position;
            clone.transform.rotation = target.transform.rotation;

            if (clone.GetComponent<BFButton>())
            {
                BFButton targetBFB = target.GetComponent<BFButton>();

                // The handler is re-bound only when the first persistent listener's target has the
                // target's name. In that case a public parameterless method of that name is found
                // by reflection and invoked on the clone's matching component. If no such method
                // exists, cmd is null and a click only ends the highlight.
                if (targetBFB.onClick.GetPersistentEventCount() > 0 && targetBFB.onClick.GetPersistentTarget(0).name.Equals(target.name))
                {
					System.Type type = targetBFB.onClick.GetPersistentTarget(0).GetType();
					System.Reflection.MethodInfo cmd = type.GetMethod(targetBFB.onClick.GetPersistentMethodName(0), new System.Type[] { });
					
					// A click runs the re-bound handler first and then calls Unhighlight, which
					// destroys the clone.
					UnityAction ua = new UnityAction(() =>
					{
						if (clone != null && cmd != null)
						{
							cmd.Invoke(clone.GetComponent(type), null);
						}
						
						Unhighlight();
					});

					// Clearing listeners and switching off the copied first persistent call keep
					// one click from firing twice.
					clone.GetComponent<BFButton>().onClick.RemoveAllListeners();
					clone.GetComponent<BFButton>().onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
                    clone.GetComponent<BFButton>().onClick.AddListener(ua);
                }
                else
                {
                    // Otherwise a click on the clone only ends the highlight; the original handler
                    // does not run.
                    UnityAction ua = new UnityAction(() =>
                    {
                        Unhighlight();
                    });

                    clone.GetComponent<BFButton>().onClick.RemoveAllListeners();
                    clone.GetComponent<BFButton>().onClick.AddListener(ua);
                }

                // Instantiate appends "(Clone)" to the name; this sets it back to the target's
                // name.
                clone.name = target.name;
                clone.GetComponent<BFButton>().ParentDialogName = target.GetComponent<BFButton>().GetParentDialogName();
            }

            if (clone.GetComponent<Animator>())
            {
                // With the Animator off, the clone's properties come only from the copies made
                // here and in LateUpdate.
                clone.GetComponent<Animator>().enabled = false;
            }

            BFButton[] bfbChildren = clone.GetComponentsInChildren<BFButton>(true);

            for (int i = 0; i< bfbChildren.Length; i++)
            {
                // A child button whose name is also found in the target has its listeners replaced
                // by Unhighlight, so clicking it only ends the highlight. Other child buttons keep
                // what instantiation copied.
                if (target.transform.Find(bfbChildren[i].name, true)!= null)
                {
                    if (bfbChildren[i].onClick.GetPersistentEventCount() > 0)
                    {
                        bfbChildren[i].onClick.GetPersistentTarget(0);
                    }

                    bfbChildren[i].GetComponent<BFButton>().onClick.RemoveAllListeners();
                    bfbChildren[i].GetComponent<BFButton>().onClick.AddListener(() =>
                    {
                        Unhighlight();
                    });

                    bfbChildren[i].GetComponent<BFButton>().ParentDialogName = target.transform.Find(bfbChildren[i].name, true).GetComponent<BFButton>().GetParentDialogName();
                }
            }

            // LateUpdate needs mTarget to keep the clone alive; if it were null, the clone would
            // be torn down on the next frame outside a screen-space-camera dialog.
            UIManager.Instance.DarkeningLayer.mTarget = target;
            UIManager.Instance.DarkeningLayer.HighlightedObject = clone;

            PlayableCard card = clone.transform.GetComponentInChildren<PlayableCard>();
            if(card != null)
            {
                card.UpdateSliderText();
            }
        }

        if (UIManager.Instance.TopDialog != null)
        {
            if (UIManager.Instance.TopDialog.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceCamera)
            {
                UIManager.Instance.DarkeningLayer.transform.SetParent(UIManager.Instance.TopDialog.transform, false);
            }
            else
            {
                UIManager.Instance.DarkeningLayer.transform.SetParent(UIManager.Instance.ArrowIndicators.transform, false);
            }
        }
    }

    /// <summary>
    /// Unlike HighlightItem, this uses a fixed alpha of 0.5 and neither activates the layer nor
    /// enables the parent's CanvasGroup. The clone is also given the target's own onClick event
    /// objects, since UnityEvent is a class and the assignment shares it, so clicks on the clone
    /// run the original handlers.
    /// </summary>
    public void Highlight(GameObject target)
    {
        if (target != null && HighlightedObject == null)
        {
            // darken everything
            LeanTween.alpha(this.image.GetComponent<RectTransform>(), 0.5f, 0.25f);
            GetComponent<CanvasGroup>().interactable = true;
            GetComponent<CanvasGroup>().blocksRaycasts = true;

            // create highlighted object
            GameObject clone = GameObject.Instantiate(target);
            clone.transform.SetParent(transform, true);
            clone.GetComponent<RectTransform>().sizeDelta = target.GetComponent<RectTransform>().sizeDelta;
            // Uses the same world-scale ratio as LateUpdate, so the clone matches the target's
            // world size under this layer.
            clone.transform.localScale = new Vector3(target.transform.lossyScale.x/transform.lossyScale.x, target.transform.lossyScale.y/transform.lossyScale.y, target.transform.lossyScale.z/transform.lossyScale.z);
            clone.transform.position = target.transform.position;
            clone.transform.rotation = target.transform.rotation;

            if (clone.GetComponent<BFButton>())
            {
                clone.GetComponent<BFButton>().onClick = target.GetComponent<BFButton>().onClick;
                clone.name = target.name;
                clone.GetComponent<BFButton>().ParentDialogName = target.GetComponent<BFButton>().GetParentDialogName();
            }

            BFButton[] bfbChildren = clone.GetComponentsInChildren<BFButton>(true);

            for (int i = 0; i < bfbChildren.Length; i++)
            {
                // Transform.Find with one argument matches only a path from the target's direct
                // children, so child buttons deeper in the hierarchy keep the listeners
                // instantiation copied.
                if (target.transform.Find(bfbChildren[i].name) != null)
                {
                    bfbChildren[i].onClick = target.transform.Find(bfbChildren[i].name).GetComponent<BFButton>().onClick;
                    bfbChildren[i].GetComponent<BFButton>().ParentDialogName = target.transform.Find(bfbChildren[i].name).GetComponent<BFButton>().GetParentDialogName();
                }
            }
            
            mTarget = target;
            HighlightedObject = clone;
        }

        // Unlike the static version, with no top dialog this reparents to ArrowIndicators.
        if (UIManager.Instance.TopDialog != null && UIManager.Instance.TopDialog.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceCamera)
        {
            transform.SetParent(UIManager.Instance.TopDialog.transform, false);
        }
        else
        {
            transform.SetParent(UIManager.Instance.ArrowIndicators.transform, false);
        }
    }

    /// <summary>
    /// Keeps the GameObject active and leaves the parent's CanvasGroup untouched; Unhighlight
    /// switches off both.
    /// </summary>
    public void UnhighlightLayer()
    {
        image.color = new Color(0, 0, 0, 0);
        transform.SetParent(UIManager.Instance.ArrowIndicators.transform, false);

        if (HighlightedObject != null)
        {
            Destroy(HighlightedObject);
            HighlightedObject = null;
        }

        mTarget = null;
        GetComponent<CanvasGroup>().interactable = false;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
}
