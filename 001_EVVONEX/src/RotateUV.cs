using UnityEngine;

public class RotateUV : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Debug.Log(GetComponent<Renderer>().material.GetMatrix("_Rotation"));
        // Renderer.material gives this renderer its own material copy, whose _Rotation becomes all
        // zeros.
        GetComponent<Renderer>().material.SetMatrix("_Rotation", Matrix4x4.zero);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
