using UnityEngine;

public class FX_Tornado : MonoBehaviour
{
    public float speed;

    // Update is called once per frame
    void Update()
    {
        // Spins around the local up axis at speed degrees per second.
        transform.Rotate(Vector3.up * (speed * Time.deltaTime));
    }
}
