/*
 * Base for animator state behaviours that look up visual effect data for the object an animator
 * belongs to. A subclass supplies a key through UxComponentKey; GetVisualUxComponent passes the
 * animator and that key to the resolver held by Anvil, and GetPrefab then reads a prefab from the
 * returned component's key-to-prefab map. Each helper returns null when its lookup comes back
 * empty.
 */
using EVVONEX.Anvil;
using EVVONEX.UX.RTS;
using UnityEngine;

public abstract class BFFXStateMachineBehaviour : StateMachineBehaviour
{
    public abstract string UxComponentKey
    {
        get;
    }

    protected RTSBaseObjectUX GetBaseObjectUX(Animator animator)
    {
        // Searches the animator's own object and then its parents, so the animator can sit on any
        // child of the visual.
        var visual = animator.GetComponentInParent<RTSBaseObjectVisual>();
        if (visual == null)
        {
            return null;
        }

        return visual.UXObject;
    }

    protected VisualUxComponent GetVisualUxComponent(Animator animator)
    {
        if (animator == null)
        {
            Debug.LogError("animator != null", this);
            return null;
        }

        IVisualUxComponentResolver resolver = Anvil.VisualUxComponentResolver;
        VisualUxComponent component = resolver.GetUxComponent(animator, UxComponentKey);
        if (component == null)
        {
            Debug.LogWarningFormat(this, "component != null. {0}", UxComponentKey);
            return null;
        }

        return component;
    }

    protected GameObject GetPrefab(VisualUxComponent component, string prefabKey, bool errorOnNull = true)
    {
        if (component == null)
        {
            return null;
        }

        GameObject prefab;
        if (!component.KeyToPrefab.TryGetValue(prefabKey, out prefab))
        {
            return null;
        }

        return prefab;
    }
}
