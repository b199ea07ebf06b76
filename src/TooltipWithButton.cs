/*
 * A tooltip variant whose Setup positions and fades it in like Show, but with no text, no side
 * placement, no same-target toggle and no change to Showing. Its Hide has the same name instead of
 * overriding, so it runs only through a TooltipWithButton reference. That Hide deactivates this
 * object rather than the parent and leaves ObjectAttached set.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class TooltipWithButton : Tooltip
{

    /// <summary>
    /// Always uses the above or below placement. A null target deactivates the parent at once.
    /// </summary>
    public void Setup(GameObject objectToAttach, bool WorldObject = false)
    {
        ObjectAttached = objectToAttach;
        InWorldSpace = WorldObject;

        if (ObjectAttached == null)
        {
            transform.parent.gameObject.SetActive(false);
            return;
        }

        var position = GetClosestOnScreenPosition();

        gameObject.transform.position = position;
        transform.parent.gameObject.SetActive(true);
        transform.gameObject.SetActive(true);
        transform.gameObject.SetActive(true);

        LeanTween.cancel(gameObject);
        GetComponent<CanvasGroup>().alpha = alphaStart;
        LeanTween.value(gameObject, a => GetComponent<CanvasGroup>().alpha = a, alphaStart, alphaEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);

        transform.localScale = new Vector3(scaleStart, scaleStart, 1);
        LeanTween.value(gameObject, a => transform.localScale = new Vector3(a, a, 1), scaleStart, scaleEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);
    }
    void Start()
    {

    }

    public void Hide()
    {
        if (!gameObject.activeInHierarchy)
            return;

        LeanTween.cancel(gameObject);
        
        LeanTween.value(gameObject, a => GetComponent<CanvasGroup>().alpha = a, alphaEnd, alphaStart, animationTime).setEase(LeanTweenType.easeInOutQuart).setOnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        LeanTween.value(gameObject, a => transform.localScale = new Vector3(a, a, 1), scaleEnd, scaleStart, animationTime).setEase(LeanTweenType.easeInOutQuart);

    }

    void Update() {

    }
}
