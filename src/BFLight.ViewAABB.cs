using UnityEngine;

/// <summary>The view-space half of BFLight: the tangent points of a point light's sphere seen from the camera.</summary>
public partial class BFLight
{
	/// <summary>
	/// Tangent points of the sphere in the view's x/z plane: the left edge (top) and the right edge
	/// (bottom) of its screen bounds. The sphere must not contain the camera.
	/// </summary>
	private static void GetHorizontalViewAABBIntersection(Vector3 centerView, float range, out Vector3 top, out Vector3 bottom)
	{
		float x0, z0, x1, z1;
		GetAABBIntersection(new Vector2(centerView.x, centerView.z), range, out x0, out z0, out x1, out z1);
		
		// The tangent planes hold the view's y axis, so the tangent points keep the centre's height.
		top = new Vector3(x0, centerView.y, z0);
		bottom = new Vector3(x1, centerView.y, z1);
	}
	
	/// <summary>
	/// Tangent points of the sphere in the view's y/z plane: the lower edge (left) and the upper edge
	/// (right) of its screen bounds. The sphere must not contain the camera.
	/// </summary>
	private static void GetVerticalViewAABBIntersection(Vector3 centerView, float range, out Vector3 left, out Vector3 right)
	{
		float y0, z0, y1, z1;
		GetAABBIntersection(new Vector2(centerView.y, centerView.z), range, out y0, out z0, out y1, out z1);
		
		left = new Vector3(centerView.x, y0, z0);
		right = new Vector3(centerView.x, y1, z1);
	}
}
