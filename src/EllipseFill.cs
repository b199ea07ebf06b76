using UnityEngine;

public class EllipseFill : MonoBehaviour
{
    /// <summary>
    /// this is the object that contains the UI shader.  It is separated from
    /// the MonoBehaviour because we do not want the object to "disappear" when
    /// it's scale is zeroed out.  We want it to be not visible, which is what 
    /// we will do, instead by disabling it.
    /// </summary>
    public GameObject Fill;
}
