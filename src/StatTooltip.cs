/*
 * Fills a tooltip with one stat row per type and amount pair, reusing the rows already under
 * StatContainer and instantiating more from StatPrefab when needed. It then places the tooltip
 * near the attached object and fades and scales it in with LeanTween. Hide runs the same tweens in
 * reverse and deactivates the object when the fade ends, and Showing makes Hide do nothing when
 * the tooltip is already hidden.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

public class StatTooltip : Tooltip
{
    public Transform StatContainer;
    public GameObject StatPrefab;

    public void Setup(GameObject objectToAttach, List<MiniInfoObj.Types> types, List<FixedPointNumber> amounts, Camera camera = null)
    {
        // An empty list returns before anything else, leaving the previous rows, position and
        // visibility as they were.
        if (types.Count == 0)
        {
            return;
        }

        for (var i = 0; i < types.Count; i++)
        {
            // A type with no matching amount gets no row; for example, three types and two amounts
            // fill rows 0 and 1 only.
            if (amounts.Count > i)
            {
                MiniInfoObj miniInfo = null;
                if (StatContainer.childCount > i)
                {
                    miniInfo = StatContainer.GetChild(i).GetComponent<MiniInfoObj>();
                }
                else
                {
                    miniInfo = Instantiate(StatPrefab).GetComponent<MiniInfoObj>();
                }

                miniInfo.Setup(types[i], amounts[i]);
                miniInfo.transform.SetParent(StatContainer);
                miniInfo.gameObject.SetActive(true);
            }
        }

        // Rows past the type count are deactivated rather than destroyed, so later calls can reuse
        // them.
        for (var i = types.Count; i < StatContainer.childCount; i++)
        {
            StatContainer.GetChild(i).gameObject.SetActive(false);
        }

        ObjectAttached = objectToAttach;
        WorldSpaceUICamera = camera;

        // With no object to attach to, the parent is hidden and no tween starts.
        if (ObjectAttached == null)
        {
            transform.parent.gameObject.SetActive(false);
            return;
        }

        var newPos = GetClosestOnScreenPosition();
        if (IsSide)
        {
            newPos = GetClosestOnScreenPositionSide();
        }

        gameObject.transform.position = newPos;

        transform.parent.gameObject.SetActive(true);
        transform.gameObject.SetActive(true);

        // Stops any tweens still running on this object, so a pending hide fade does not overwrite
        // the new alpha and scale.
        LeanTween.cancel(gameObject);

        GetComponent<CanvasGroup>().alpha = alphaStart;
        LeanTween.value(gameObject, (a) => GetComponent<CanvasGroup>().alpha = a, alphaStart, alphaEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);
        transform.localScale = new Vector3(scaleStart, scaleStart, 1.0f);
        LeanTween.value(gameObject, (a) => transform.localScale = new Vector3(a, a, 1.0f), scaleStart, scaleEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);

        Showing = true;
    }

    public void Hide() 
    {
        if (!gameObject.activeInHierarchy || !Showing)
        {
            return;
        }

        Showing = false;
        LeanTween.cancel(gameObject);
        
        LeanTween.value(gameObject, (a) => GetComponent<CanvasGroup>().alpha = a, alphaEnd, alphaStart, animationTime).setEase(LeanTweenType.easeInOutQuart).setOnComplete(() => 
        {
            gameObject.SetActive(false);
        });

        LeanTween.value(gameObject, (a) => transform.localScale = new Vector3(a, a, 1.0f), scaleEnd, scaleStart, animationTime).setEase(LeanTweenType.easeInOutQuart);
    }
}
