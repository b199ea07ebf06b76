using UnityEngine;

public class RotateUV : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Debug.Log(GetComponent<Renderer>().material.GetMatrix("_Rotation"));
        // Renderer.material gives this renderer its own material copy, whose _Rotation becomes the
        // identity.
        GetComponent<Renderer>().material.SetMatrix("_Rotation", Matrix4x4.identity);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
