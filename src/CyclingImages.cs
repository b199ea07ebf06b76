/*
 * Runs an auto-advancing carousel of message-of-the-day banners built from ProtoMOTD data, with
 * one indicator dot per banner. SetupBanners builds each banner and an optional invisible
 * full-size button, keeps the component hidden until the banner assets have loaded, and then sets
 * the banner count and the dots. Update moves to the next slide after each DelayBetweenCycle
 * interval. Slide tweens the container back and forth between the first and last banner. Drag
 * handlers pause the cycle and cancel a running tween, and on release take the nearest slide as
 * the current one.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CyclingImages : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    public RectTransform ImagesContainer;
    public float DelayBetweenCycle;
    public ScrollRect Scroll;
    public Transform DotsContainer;
    public Sprite DotOn;
    public Sprite DotOff;
    public GameObject DotPrefab;
    public string ChangeSound;

    public bool dragging;

    private float _timeSinceLastCycle;
    private bool _dragging = false;
    /// <summary>
    /// Index of the banner in view, kept between 0 and the last child.
    /// </summary>
    private int _currentSlideIndex = 0;
    /// <summary>
    /// When true the carousel is moving back toward index 0; it flips at either end, so sliding
    /// goes back and forth instead of wrapping.
    /// </summary>
    private bool _slideRight;
    /// <summary>
    /// Measured lazily from the first child, assuming every banner has the same width.
    /// </summary>
    private float _childWidth;
    private Image[] _dots;
    /// <summary>
    /// Banner count, set only when the asset callback runs, so Update and UpdateDots do nothing
    /// before then.
    /// </summary>
    private int children;
    private AssetRequestCache mAssetRequestCache = new AssetRequestCache();

    public int currentTween = -1;
    private int _currentTween = -1;

    void Update()
    {
        if (_dragging || children <= 1)
            return;

        // The timer grows only on frames that do not slide, so the slide fires on the first frame
        // after the delay is reached and then starts again from zero.
        if (_timeSinceLastCycle >= DelayBetweenCycle)
        {
            _timeSinceLastCycle = 0f;
            Slide();
        }
        else
        {
            _timeSinceLastCycle += Time.deltaTime;
        }
    }

    void Slide(int index = -1)
    {
        if (_dragging)
            return;

        if (!string.IsNullOrEmpty(ChangeSound))
            BFAudioManager.PlaySound(ChangeSound);
        if(_childWidth == 0)
            _childWidth = ImagesContainer.GetChild(0).GetComponent<RectTransform>().rect.width;

        // Stops any tween still running on the container so that two tweens don't drive the
        // position at once.
        LeanTween.cancel(ImagesContainer.gameObject);
        Vector2 endPos;
        Vector2 startPos = ImagesContainer.anchoredPosition;
        if(_slideRight)
        {
            // Target x is minus index times width. With 500-wide banners, moving back from index 2
            // ends at x = -500. Reaching index 0 turns the direction forward again.
            endPos = new Vector2(-(_currentSlideIndex - 1) * _childWidth, 0f);
            _currentSlideIndex--;
            if(_currentSlideIndex == 0)
                _slideRight = false;
        }
        else
        {
            endPos = new Vector2(-(_currentSlideIndex + 1) * _childWidth, 0);
            _currentSlideIndex++;
            // With 3 banners the order is 0, 1, 2, 1, 0, 1, …, turning at childCount - 1.
            if(_currentSlideIndex == ImagesContainer.childCount - 1)
                _slideRight = true;
        }

        _currentTween = LeanTween.value(ImagesContainer.gameObject, (v) => ImagesContainer.anchoredPosition = v, startPos, endPos, 0.75f).setEase(LeanTweenType.easeOutQuart).id;
        // Dots change 0.4 seconds into the 0.75-second tween, roughly when the new banner is
        // mostly in view.
        LeanTween.delayedCall(0.4f, UpdateDots);
    }

    public void SetupBanners()
    {
        // Stays hidden until the banner assets finish loading in the callback below.
        gameObject.SetActive(false);

        List<ProtoBase> motds = new List<ProtoBase>(RTSData.LoadedData.GetProtoInstances<ProtoMOTD>());

        // Ascending Priority. Each new banner is then placed first among the siblings, so the
        // final child order is the reverse of this sort.
        motds.Sort((x, y) => ((x as ProtoMOTD).Priority.CompareTo((y as ProtoMOTD).Priority)));

        for (int i = 0; i < motds.Count; i++)
        {
            ProtoMOTD motd = motds[i] as ProtoMOTD;
            if (motd == null)
                continue;

            ProtoMOTD pMotd = motds[i] as ProtoMOTD;
            ProtoDialog proto = pMotd.GetProtoDialog();

            GameObject obj = new GameObject(string.Format("{0} - {1}", i, motd.Name));
            obj.transform.SetParent(ImagesContainer);
            obj.transform.SetAsFirstSibling();
            TemplateDialog.Setup(obj, proto, pMotd, mAssetRequestCache, null);

            if (pMotd.actions != null && pMotd.actions.Count > 0)
            {

                // A transparent overlay button covering the whole banner; it carries the banner's
                // actions and darkens to 25% black while pressed.
                GameObject buttonObj = new GameObject("__MOTD Button__");
                buttonObj.transform.SetParent(obj.transform, false);
                buttonObj.AddComponent<RectTransform>().SetAnchorsToFill();

                Image img = buttonObj.AddComponent<Image>();
                BFButton btn = buttonObj.AddComponent<BFButton>();

                ColorBlock block;
                block = new ColorBlock();

                block.normalColor = Color.clear;
                block.highlightedColor = Color.clear;
                block.pressedColor = new Color(0.0f, 0.0f, 0.0f, 0.25f);
                block.disabledColor = new Color(0.0f, 0.0f, 0.0f, 0.25f);
                block.colorMultiplier = 1.0f;
                btn.targetGraphic = img;
                btn.colors = block;
                if(!string.IsNullOrEmpty(pMotd.buttonSound))
                {
                    btn.ButtonSound = BFButton.ButtonTypes.Other;
                    btn.ButtonSoundOverride = pMotd.buttonSound;
                }
                TemplateDialog.AssignButtonAction(btn, pMotd.actions);
            }

            LayoutElement layoutElement = obj.AddComponent<LayoutElement>();
            // Each banner is sized to the container's parent, so one banner fills the visible area
            // and one child width moves exactly one banner.
            layoutElement.preferredHeight = ImagesContainer.parent.GetComponent<RectTransform>().rect.height;
            layoutElement.preferredWidth = ImagesContainer.parent.GetComponent<RectTransform>().rect.width;
            obj.transform.localScale = Vector3.one;
        }

        mAssetRequestCache.WaitForRequests((MultiAssetRequest requests) =>
            {
                // Unity reports a destroyed object as null, so this skips the setup if the
                // carousel was destroyed before the assets arrived.
                if(ImagesContainer == null)
                    return;
                gameObject.SetActive(true);
                
                int dotCount = DotsContainer.childCount;
                children = ImagesContainer.childCount;
                if(children > 1)
                {
                    // Clones the first existing dot until there is one per banner; DotsContainer
                    // must already hold at least one dot. With more than one banner, dot i matches
                    // banner i by sibling order.
                    for(int i = dotCount; i < children; i++)
                    {
                        GameObject dot = GameObject.Instantiate(DotsContainer.GetChild(0).gameObject);
                        dot.GetComponent<Image>().sprite = DotOff;
                        dot.transform.SetParent(DotsContainer);
                        dot.transform.SetAsLastSibling();
                    }

                    _dots = DotsContainer.GetComponentsInChildren<Image>();
                    UpdateDots();
                }
                else
                {
                    // A single banner (or none) gets no dots, and Update never cycles it.
                    DotsContainer.gameObject.SetActive(false);
                }
            });
    }

    /// <summary>
    /// Restarts the idle timer so the carousel does not jump right after the user lets go, and
    /// takes the slide nearest the released position as the current one.
    /// </summary>
    public void OnEndDrag(PointerEventData data)
    {
        _timeSinceLastCycle = 0f;
        _dragging = false;
        if (children > 1)
        {
            _currentSlideIndex = GetIndexFromDrag();
            // At either end the direction is set to point inward, so the next automatic step stays
            // in range.
            if (_currentSlideIndex == 0)
                _slideRight = false;
            else if (_currentSlideIndex == children - 1)
                _slideRight = true;
        }
        UpdateDots();
    }

    public void UpdateDots()
    {
        // UpdateDots also runs from a delayed call queued in Slide, which can fire after the
        // component is destroyed; the Unity null check covers that.
        if (this == null || gameObject == null || children <= 1)
            return;

        int index = _currentSlideIndex;
        for(int i = 0; i < _dots.Length; i++)
        {
            _dots[i].sprite = index == i ? DotOn : DotOff;
        }
    }

    /// <summary>
    /// Picks the slide whose normalized point is closest to the ScrollRect's horizontal position.
    /// With 4 slides and position 0.45 the distances are 0.45, 0.12, 0.22 and 0.55, giving index 1.
    /// On a tie the lower index wins because the comparison is strict. It is only called with more
    /// than one banner, so the division is never by zero.
    /// </summary>
    private int GetIndexFromDrag()
    {
        int currentIndex = 0;
        float minDistance = float.MaxValue;
        for(int i = 0; i < children; i++)
        {
            // Maps slide i to i / (children - 1). With 4 slides the points are 0, 1/3, 2/3 and 1.
            float pos = (float)i / (float)(children - 1);
            float dist = Mathf.Abs(pos - Scroll.horizontalNormalizedPosition);
            if(dist < minDistance)
            {
                currentIndex = i;
                minDistance = dist;
            }
        }

        return currentIndex;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        // While this flag is set, Update and Slide do nothing, so the user's drag is not
        // overridden.
        _dragging = true;

        // Cancel tweening.
        if (_currentTween != -1)
        {
            LTDescr descr = LeanTween.description(_currentTween);
            // The description may be missing if the tween has already finished; the id is cleared
            // either way.
            if (descr != null)
                LeanTween.cancel(descr.ltRect, _currentTween);

            _currentTween = -1;
        }
    }
}
