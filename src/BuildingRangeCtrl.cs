/*
 * Shows a building's attack range in one of two ways: as a pair of scaled rings for the maximum
 * and minimum range, or as one of seven preset shape overlays. SetRange scales and shows or hides
 * each ring, and it hides every shape. SetShape hides both rings and every shape, then shows the
 * one shape whose precomputed hash equals its argument. Whichever method is called last decides
 * what is visible, so rings and shapes are never left showing together by these two methods.
 */
using UnityEngine;

public class BuildingRangeCtrl : MonoBehaviour
{
    public float maxAttackRange;
    public float minAttackRange;

    public Transform maxRangeCircle;
    public Transform minRangeCircle;

    public Transform Shape5Plus;
    public Transform Shape5Box;
    public Transform Shape5X;
    public Transform Shape3Box;
    public Transform ShapeSpiral;
    public Transform ShapeClover;
    public Transform ShapeBlockout;

    /// <summary>
    /// SetShape compares its argument against these keys. A caller gets a match only by hashing the
    /// same string with string.GetHashCode in the same process, for example "Clover".GetHashCode().
    /// </summary>
    private static int FivePlusHash = "FivePlus".GetHashCode();
    private static int FiveXHash = "FiveX".GetHashCode();
    private static int FiveSquareHash = "FiveSquare".GetHashCode();
    private static int ThreeSquareHash = "ThreeSquare".GetHashCode();
    private static int BlockoutHash = "Blockout".GetHashCode();
    private static int SpiralHash = "Spiral".GetHashCode();
    private static int CloverHash = "Clover".GetHashCode();

    private Vector3 maxPosition;
    private Vector3 minPosition;

    /// <summary>
    /// Each ring is handled on its own. Passing 0 as minRange hides the inner ring and leaves only
    /// the outer one.
    /// </summary>
    public void SetRange(float maxRange, float minRange)
    {
        SetRing(maxRangeCircle, maxRange);
        SetRing(minRangeCircle, minRange);
    }

    private void SetRing(Transform ring, float range)
    {
        if (range > 0)
        {
            // The scale is half the range, so a range of 10 gives a local scale of (5, 5, 5). A
            // range of zero or less hides the ring instead.
            float mod_ring_scale = range * 0.5f;
            ring.localScale = new Vector3(mod_ring_scale, mod_ring_scale, mod_ring_scale);
            ring.gameObject.SetActive(true);
        }
        else
        {
            ring.gameObject.SetActive(false);
        }

        // Shapes are hidden on every ring update, which happens twice per SetRange. Because of
        // this, a SetRange call undoes any earlier SetShape.
        Shape5Plus.gameObject.SetActive(false);
        Shape5Box.gameObject.SetActive(false);
        Shape5X.gameObject.SetActive(false);
        Shape3Box.gameObject.SetActive(false);
        ShapeSpiral.gameObject.SetActive(false);
        ShapeClover.gameObject.SetActive(false);
        ShapeBlockout.gameObject.SetActive(false);
    }

    /// <summary>
    /// An unknown hash leaves targetShape null, so everything stays hidden and neither rings nor
    /// shapes are shown.
    /// </summary>
    public void SetShape(int shapeHashCode)
    {
        Shape5Plus.gameObject.SetActive(false);
        Shape5Box.gameObject.SetActive(false);
        Shape5X.gameObject.SetActive(false);
        Shape3Box.gameObject.SetActive(false);
        ShapeSpiral.gameObject.SetActive(false);
        ShapeClover.gameObject.SetActive(false);
        ShapeBlockout.gameObject.SetActive(false);

        minRangeCircle.gameObject.SetActive(false);
        maxRangeCircle.gameObject.SetActive(false);

        Transform targetShape = null;

        if (shapeHashCode == FivePlusHash)
            targetShape = Shape5Plus;
        else if (shapeHashCode == FiveXHash)
            targetShape = Shape5X;
        else if (shapeHashCode == FiveSquareHash)
            targetShape = Shape5Box;
        else if (shapeHashCode == ThreeSquareHash)
            targetShape = Shape3Box;
        else if (shapeHashCode == SpiralHash)
            targetShape = ShapeSpiral;
        else if (shapeHashCode == CloverHash)
            targetShape = ShapeClover;
        else if (shapeHashCode == BlockoutHash)
            targetShape = ShapeBlockout;

        if (targetShape != null)
        {
            targetShape.gameObject.SetActive(true);
        }
    }
}
