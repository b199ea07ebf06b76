// Stand-in for the LeanTween library's LeanTween class: starts tweens and delayed calls and keeps
// them running with the frame loop's time (Time.deltaTime), through a hidden LeanTweenRunner object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts, finds and cancels tweens. Tweens advance once a frame, while their target exists.
/// </summary>
public static class LeanTween
{
    private static readonly List<LTDescr> sTweens = new List<LTDescr>();
    private static int sLastId;
    private static LeanTweenRunner sRunner;

    #region Values
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.SetFloat(from, to);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.SetColor(from, to);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.SetVector2(from, to, callOnUpdate);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
    {
        LTDescr d = Add(gameObject, time);
        d.SetVector3(from, to, callOnUpdate);
        return d;
    }
    #endregion

    #region Delayed calls
    /// <summary>Calls back after delayTime seconds.</summary>
    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    /// <summary>Calls back after delayTime seconds, with a null argument.</summary>
    public static LTDescr delayedCall(float delayTime, Action<object> callback)
    {
        return Add(null, delayTime).setOnComplete(() => callback(null));
    }

    /// <summary>Calls back after delayTime seconds unless gameObject is destroyed first.</summary>
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(gameObject, delayTime).setOnComplete(callback);
    }
    #endregion

    #region Transform tweens
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.position, v => t.position = v, to);
        return d;
    }

    /// <summary>Moves along the bezier path given in groups of four points.</summary>
    public static LTDescr move(GameObject gameObject, Vector3[] path, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetPath(path, v => t.position = v);
        return d;
    }

    /// <summary>Moves a UI element's anchored position.</summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        LTDescr d = Add(rectTrans.gameObject, time);
        d.SetProperty(() => rectTrans.anchoredPosition3D, v => rectTrans.anchoredPosition3D = v, to);
        return d;
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.position.y, y => { Vector3 p = t.position; p.y = y; t.position = p; }, to);
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localPosition, v => t.localPosition = v, to);
        return d;
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, to);
        return d;
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }, to);
        return d;
    }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localPosition.z, z => { Vector3 p = t.localPosition; p.z = z; t.localPosition = p; }, to);
        return d;
    }

    /// <summary>Turns to the given Euler angles.</summary>
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        // Interpolates the Euler angle values directly from their current values to the target, so
        // a turn from 350 to 10 degrees sweeps back through 340 degrees; LeanTween's rotate first
        // shifts the target to the nearest equivalent angle and turns 20 degrees.
        d.SetProperty(() => t.eulerAngles, v => t.eulerAngles = v, to);
        return d;
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localEulerAngles, v => t.localEulerAngles = v, to);
        return d;
    }

    public static LTDescr rotateX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localEulerAngles.x, x => { Vector3 e = t.localEulerAngles; e.x = x; t.localEulerAngles = e; }, to);
        return d;
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localEulerAngles.y, y => { Vector3 e = t.localEulerAngles; e.y = y; t.localEulerAngles = e; }, to);
        return d;
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localEulerAngles.z, z => { Vector3 e = t.localEulerAngles; e.z = z; t.localEulerAngles = e; }, to);
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localScale, v => t.localScale = v, to);
        return d;
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return scale(rectTrans.gameObject, to, time);
    }

    public static LTDescr scaleZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        LTDescr d = Add(gameObject, time);
        d.SetProperty(() => t.localScale.z, z => { Vector3 s = t.localScale; s.z = z; t.localScale = s; }, to);
        return d;
    }
    #endregion

    #region Colour tweens
    /// <summary>Fades a UI graphic, or else the renderer's material colour, to the given alpha.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(gameObject, time);
        Graphic graphic = gameObject.GetComponent<Graphic>();
        if (graphic != null)
        {
            d.SetProperty(() => graphic.color.a, a => { Color c = graphic.color; c.a = a; graphic.color = c; }, to);
            return d;
        }
        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer != null)
        {
            d.SetProperty(() => renderer.material.color.a, a => { Color c = renderer.material.color; c.a = a; renderer.material.color = c; }, to);
        }
        return d;
    }

    /// <summary>Fades the UI graphic on the RectTransform's object to the given alpha.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        return alpha(rectTrans.gameObject, to, time);
    }

    /// <summary>Tweens the colour of the UI graphic on the RectTransform's object.</summary>
    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        LTDescr d = Add(rectTrans.gameObject, time);
        Graphic graphic = rectTrans.GetComponent<Graphic>();
        if (graphic != null)
        {
            d.SetProperty(() => graphic.color, c => graphic.color = c, to);
        }
        return d;
    }
    #endregion

    #region Queries and cancelling
    /// <summary>The running tween with this id, or null once it has ended or been cancelled.</summary>
    public static LTDescr description(int uniqueId)
    {
        foreach (LTDescr d in sTweens)
        {
            if (d.id == uniqueId)
            {
                return d;
            }
        }
        return null;
    }

    /// <summary>True while any tween on the object runs or waits.</summary>
    public static bool isTweening(GameObject gameObject)
    {
        foreach (LTDescr d in sTweens)
        {
            if ((object)d.Target == gameObject && gameObject != null)
            {
                return true;
            }
        }
        return false;
    }

    public static bool isTweening(int uniqueId)
    {
        return description(uniqueId) != null;
    }

    /// <summary>Stops every tween on the object.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in sTweens.ToArray())
        {
            if ((object)d.Target == gameObject)
            {
                Remove(d);
            }
        }
    }

    /// <summary>Stops the tween with this id if it runs on the object.</summary>
    public static void cancel(GameObject gameObject, int uniqueId)
    {
        LTDescr d = description(uniqueId);
        if (d != null && (object)d.Target == gameObject)
        {
            Remove(d);
        }
    }

    /// <summary>Stops the tween with this id if it runs on the RectTransform's object, or on any object when rectTrans is null.</summary>
    public static void cancel(RectTransform rectTrans, int uniqueId)
    {
        LTDescr d = description(uniqueId);
        if (d != null && ((object)rectTrans == null || (object)d.Target == rectTrans.gameObject))
        {
            Remove(d);
        }
    }

    private static void CancelId(int uniqueId)
    {
        LTDescr d = description(uniqueId);
        if (d != null)
        {
            Remove(d);
        }
    }

    /// <summary>Stops the tweens with these ids; a null list stops nothing.</summary>
    public static void cancelAll(List<int> uniqueIds)
    {
        if (uniqueIds == null)
        {
            return;
        }
        foreach (int id in uniqueIds.ToArray())
        {
            CancelId(id);
        }
    }

    public static void cancelAll()
    {
        cancelAll(false);
    }

    /// <summary>Stops every tween, calling their completion callbacks if callComplete.</summary>
    public static void cancelAll(bool callComplete)
    {
        LTDescr[] all = sTweens.ToArray();
        foreach (LTDescr d in all)
        {
            Remove(d);
        }
        if (callComplete)
        {
            foreach (LTDescr d in all)
            {
                if (d.onComplete != null)
                {
                    d.onComplete();
                }
            }
        }
    }
    #endregion

    #region Running
    private static LTDescr Add(GameObject gameObject, float time)
    {
        if (sRunner == null)
        {
            GameObject go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            sRunner = go.AddComponent<LeanTweenRunner>();
        }
        // In this stub, ids simply count up from 1, one per tween. LeanTween instead packs a pool
        // slot index and a reuse counter into each id.
        LTDescr d = new LTDescr(++sLastId, (object)gameObject != null ? gameObject : sRunner.gameObject, time);
        // In this stub, the list of tweens grows without limit. LeanTween keeps a fixed pool of
        // tweens (maxSimultaneousTweens) and logs an error when that pool is full.
        sTweens.Add(d);
        return d;
    }

    internal static void Remove(LTDescr d)
    {
        d.toggle = false;
        sTweens.Remove(d);
    }

    /// <summary>
    /// Advances every tween by dt seconds. Tweens whose object was destroyed are dropped; ended
    /// tweens are removed before their completion callback runs.
    /// </summary>
    internal static void Update(float dt)
    {
        foreach (LTDescr d in sTweens.ToArray())
        {
            if (!d.toggle)
            {
                continue;
            }
            if (d.Target == null)
            {
                Remove(d);
                continue;
            }
            if (d.Advance(dt) && d.toggle)
            {
                Remove(d);
                if (d.onComplete != null)
                {
                    d.onComplete();
                }
            }
        }
    }
    #endregion
}
