namespace EVVONEX.UX.RTS
{
    using UnityEngine;
    using EVVONEX.PELMEVEL.RTS.ProtoData;

    /// <summary>
    /// A default implementation of the IVisualUxComponentResolver interface.
    /// This resolves a Unity component using key lookups on the current active rts gamemode and ProtoPlaceableUx assets.
    /// </summary>
    public sealed class DefaultVisualUxComponentResolver : IVisualUxComponentResolver
    {
        /// <summary>
        /// Use the CurrentModeUX, and the context root Visual key to do a simple lookup into the files ProtoDef.
        /// </summary>
        public VisualUxComponent GetUxComponent(Object context, string uxComponentKey)
        {
            // Null is returned for any failed step: null context, empty key, no active mode, no
            // root visual or an unknown key.
            VisualUxComponent result = null;
            
            if (context == null)
            {
                return result;
            }

            if (string.IsNullOrEmpty(uxComponentKey))
            {
                return result;
            }

            RTSBaseModeUX currentModeUx = EVVONEX.Anvil.Anvil.ActiveUX;
            if (currentModeUx == null)
            {
                return result;
            }

            RTSBaseObjectVisual rootVisual = null;
            // Only MonoBehaviour and Animator contexts can reach a root visual; any other Object
            // type gives null.
            MonoBehaviour component = context as MonoBehaviour;
            if (component != null)
            {
                rootVisual = component.GetComponentInParent<RTSBaseObjectVisual>();
            }
            else
            {
                Animator animator = context as Animator;
                if (animator != null)
                {
                    rootVisual = animator.GetComponentInParent<RTSBaseObjectVisual>();
                }
            }

            if (rootVisual == null)
            {
                return result;
            }

            RTSBaseObjectUX rootUX = rootVisual.UXObject;
            // Buildings read their building UX data and everything else reads its unit UX data.
            ProtoPlaceableUx uxData = (rootUX.IsBuilding) ? rootUX.ProtoBuildingUx : rootUX.ProtoUnitUx;

            ProtoUxComponent protoUxComponent;
            if (!uxData.TryGetUxComponent(uxComponentKey, out protoUxComponent))
            {
                return result;
            }

            // The ProtoUxComponent itself is the lookup key; if the active mode has no entry,
            // result stays null.
            currentModeUx.VisualUxComponents.TryGetValue(protoUxComponent, out result);

            return result;
        }
    }
}
