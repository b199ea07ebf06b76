/*
 * Keeps a line renderer's first two points on two transforms. It sets them in Start and again
 * every frame, so the line follows the objects as they move. It expects a LineRenderer on the same
 * object and both points to be assigned.
 */
using UnityEngine;

public class LineRendererPointAttach : MonoBehaviour {

    public Transform PointA;
    public Transform PointB;

    private LineRenderer lineRenderer;

    // Use this for initialization
    void Start () {
        lineRenderer = this.gameObject.GetComponent<LineRenderer>();
        lineRenderer.SetPosition(0, PointA.transform.position);
        lineRenderer.SetPosition(1, PointB.transform.position);
    }
	
	// Update is called once per frame
	void Update () {
        lineRenderer.SetPosition(0, PointA.transform.position);
        lineRenderer.SetPosition(1, PointB.transform.position);
    }
}
