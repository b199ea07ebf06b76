using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("UI/Effects/AutoLayout")]
public class AutoLayout : UIBehaviour {
  [SerializeField]
  public Direction FlowDirection;
  [SerializeField]
  public bool ResizeContainer;
  [SerializeField]
  public Vector2 BorderPadding;
  [SerializeField]
  public Vector2 BetweenItemPadding;
  [SerializeField]
  public bool Wrap;

  public enum Direction {
    Horizontal,
    Vertical
  }

  protected List<Transform> mLastKnownChildren;
  private int mUpdateCount;
  private bool scaled = false;

  protected override void Awake() {
    base.Awake();
  }

  protected override void Start() {
    base.Start();
    mLastKnownChildren = new List<Transform>(transform.childCount);
  }

  private void Update() {
  }

  private void OnGUI() {
  }

  /// <summary>
  /// Positions every child from the top-left, with offset.y kept at zero or below. This must run
  /// after the children's sizes are known, because each child's current width and height are kept.
  /// </summary>
  public void LayoutChildren() {
    var rectTransform = (RectTransform)transform;
    Vector2 containerSize = rectTransform.rect.size;
    Vector2 maxSize = Vector2.zero;
    // Store all the children when they were last laid out.
    mLastKnownChildren = new List<Transform>(transform.childCount);
    // Check if there's any work to do first.
    if (transform.childCount > 0)
    {
      // Start at the container offset (with a border).
      Vector2 offset = new Vector2(BorderPadding.x, -BorderPadding.y);
      // Holds the start of the next column or row when wrapping. It is updated after every child,
      // so it follows the largest child placed so far.
      float widthof = 0;
      for (int i = 0; i < transform.childCount; i++) {
        var child = transform.GetChild(i);
        // Store last known child.
        mLastKnownChildren.Add(child);
        var childTransform = (RectTransform)child;
        // Reset to the next row if wrapping is enabled, and we've reached the end.
        // Class is designed for horizontal arrangment by default.
        if (Wrap) {
          if(FlowDirection == Direction.Horizontal) {
            // Horizontal wrap stacks items downward and starts a new column when the next child
            // would pass the container's bottom edge. widthof holds the x just past the widest
            // item placed, plus padding.
            if (-offset.y + childTransform.rect.height > containerSize.y) {
             offset.y = -BorderPadding.y;
             offset.x = widthof;
            }
          }
          if(FlowDirection == Direction.Vertical) {
            // Vertical wrap lays items left to right and starts a new row when the next child
            // would pass the container's right edge. widthof holds the y just below the lowest item
            // placed.
            if (offset.x + childTransform.rect.width > containerSize.x) {
             offset.x = BorderPadding.x; 
             offset.y = widthof; 
            }
          }
        }

        childTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, offset.x, childTransform.rect.width);
        childTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -offset.y, childTransform.rect.height);

        // Tracks the furthest right edge and the furthest bottom edge reached so far. offsetMin.y
        // is negative below the top, so negating it gives a positive height for the container.
        maxSize = new Vector2(Mathf.Max(childTransform.offsetMax.x, maxSize.x), Mathf.Max(-childTransform.offsetMin.y, maxSize.y));
        // Offset the next item by the size of the child and the between item padding.
        
        if(FlowDirection == Direction.Horizontal) {
          if(Wrap) {
            // With wrap on, a horizontal flow steps down and not across, so each column fills
            // downward before moving right.
            offset.y = childTransform.offsetMin.y - BetweenItemPadding.y;
            widthof = Mathf.Max(widthof, childTransform.offsetMax.x + BetweenItemPadding.x);
     
          }
          else
          {
            offset.x = childTransform.offsetMax.x + BetweenItemPadding.x;
          }
        }
        else
        {
          if(Wrap)
          {
            offset.x = childTransform.offsetMax.x + BetweenItemPadding.x;
            widthof = Mathf.Min(widthof, childTransform.offsetMin.y - BetweenItemPadding.y);
      
          }
          else {
            offset.y = childTransform.offsetMin.y - BetweenItemPadding.y;
          }
        }
      }
      // Only the trailing border is added here, because the leading border is already inside the
      // child offsets. With a border of (4,4) and a last child edge at (100,-60), the size becomes
      // (104,64).
      maxSize += BorderPadding;
    }
    // Set the size of the container (with a border).
    if (ResizeContainer) {
      // The container is pinned to the top-left corner of its parent so that the computed size
      // grows right and down. With no children, maxSize stays zero and the container collapses to
      // zero size.
      rectTransform.anchorMin = new Vector2(0, 1);
      rectTransform.anchorMax = new Vector2(0, 1);
      rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, maxSize.x);
      rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, maxSize.y);
    }
  }
}
