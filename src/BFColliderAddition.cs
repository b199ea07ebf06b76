/*
 * At Start, adds a CapsuleCollider with the configured radius, height and axis to every descendant
 * whose name contains BoneSubstring. The search is recursive and depth first, and it does not
 * check the root object itself.
 */
using UnityEngine;

public class BFColliderAddition : MonoBehaviour
{
    /// <summary>
    /// Values match the 0/1/2 axis indices that CapsuleCollider.direction expects.
    /// </summary>
    public enum ColliderDirection
    {
        x_axis = 0,
        y_axis = 1,
        z_axis = 2,
    }

    public float Radius;
    public float Height;
    public ColliderDirection Direction;
    public string BoneSubstring;

    private int mBoneCount = 0;

    // Use this for initialization
    private void Start()
    {
        mBoneCount = 0;
        AddCollidersToChildren(gameObject.transform);
    }

    // Update is called once per frame
    private void Update()
    {

    }

    private void AddCollidersToChildren(Transform parentTransform)
    {
        for (int i = 0; i < parentTransform.childCount; ++i)
        {
            Transform childTransform = parentTransform.GetChild(i);
            GameObject childObject = childTransform.gameObject;
            // Contains is case-sensitive, and an empty BoneSubstring matches every descendant.
            if (childObject.name.Contains(BoneSubstring))
            {
                ++mBoneCount;
                CapsuleCollider collider = childObject.AddComponent<CapsuleCollider>();
                collider.radius = Radius;
                collider.height = Height;
                collider.direction = (int)Direction;
            }
            // Recursion also continues below matches, so nested matching bones each get their own
            // collider.
            AddCollidersToChildren(childTransform);
        }
    }
}
