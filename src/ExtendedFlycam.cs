/*
 * Moves this object with the keyboard along fixed world axes and zooms its Camera's field of view.
 * Arrow keys move on X and Z, and W and S move on Y. Shift raises the base speed from 3 to 20, and
 * moveSpeed scales the result. Keys 1 and 2 narrow and widen the field of view.
 */
using UnityEngine;

public class ExtendedFlycam : MonoBehaviour {

	[Range(0f, 10f)]
	public float moveSpeed = 1f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 right = new Vector3(1,0,0);
        Vector3 forward = new Vector3(0,0,1);
        Vector3 up= new Vector3(0,1,0);
        float currentBaseSpeed = 3.0f;
        if (Input.GetKey(KeyCode.LeftShift)|| Input.GetKey(KeyCode.RightShift))
        {
            currentBaseSpeed = 20.0f;
        }
        Vector3 v = new Vector3(0.0f, 0.0f, 0.0f);
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            v.x = -1.0f;
        }
        // When opposing keys are both held, the later check wins: right overrides left, S
        // overrides W and Down overrides Up.
        if(Input.GetKey(KeyCode.RightArrow))
        {
            v.x = 1.0f;
        }
        if (Input.GetKey(KeyCode.W))
        {
            v.y = 1.0f;
        }
        if (Input.GetKey(KeyCode.S))
        {
            v.y = -1.0f;
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            v.z = 1.0f;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            v.z = -1.0f;
        }

        float deltaTime = Time.deltaTime;
        // Capping the step at 0.06 s keeps a long frame from jumping the camera. With Shift held
        // at 60 fps and moveSpeed 1, one frame moves about 0.0167 × 20 = 0.33 units.
        if (deltaTime > 0.06f)
        {
            deltaTime = 0.06f;
        }
        transform.position += (deltaTime * currentBaseSpeed * right) * v.x  * moveSpeed;
        transform.position += (deltaTime * currentBaseSpeed * up) * v.y * moveSpeed;
        transform.position += (deltaTime * currentBaseSpeed * forward) * v.z * moveSpeed;

        // A Camera is needed on the same object. The field of view changes by 3 degrees per second
        // and is clamped to the range 0.5 to 90.
        float currentFOV = GetComponent<Camera>().fieldOfView ;

        if (Input.GetKey(KeyCode.Alpha1))
        {
            currentFOV -= deltaTime * 3.0f;
        }    
        else if (Input.GetKey(KeyCode.Alpha2))
        {
            currentFOV += deltaTime * 3.0f;
        }

        if (currentFOV < 0.5f)
            currentFOV = 0.5f;
        else if (currentFOV > 90f)
            currentFOV = 90f;
        GetComponent<Camera>().fieldOfView = currentFOV;
    }

	void OnGUI() {
	}
}
