/*
 * Empty MonoBehaviour; its Start and Update hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class CodexDialog : MonoBehaviour {

    void Start () {
	
	}
	
	void Update () {
	
	}
}
