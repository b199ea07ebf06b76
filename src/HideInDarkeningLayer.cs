/*
 * When enabled, deactivates its own GameObject if it or any ancestor has a DarkeningLayer.
 */
using UnityEngine;

[System.Serializable]
public class HideInDarkeningLayer : MonoBehaviour
{
	public void HideIfNeeded ()
    {
        DarkeningLayer ourLayer = this.gameObject.GetComponentInParent<DarkeningLayer>();

        if(ourLayer != null)
        {
            this.gameObject.SetActive(false);
        }
	}

    void OnEnable()
    {
        HideIfNeeded();
    }
}
