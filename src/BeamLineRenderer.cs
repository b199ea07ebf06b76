/*
 * Stretches a two-point LineRenderer from this object to a target, also in edit mode, and uses the
 * first child as the target when none is set.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class BeamLineRenderer : MonoBehaviour {
 
    public Transform target;
    LineRenderer line;
    void Awake(){
        line = GetComponent<LineRenderer> ();
    }
    void Update () {
        if (target == null) {
            if(transform.childCount > 0)
            {
                target = transform.GetChild(0);
            }
        }
        if (target == null) {
            return; 
        }
 
        if(line != null){
            line.SetPosition (0, transform.position);
            line.SetPosition (1, target.position);
        }
        else
        {
            // Retries when Awake found no LineRenderer; drawing resumes on the next frame.
            line = GetComponent<LineRenderer> ();
        }
    }
}
