/*
 * Shows a panel once internet access has been unreachable for more than ten seconds, with the
 * elapsed whole seconds. The panel hides as soon as reachability returns.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class InternetConnectivityWidget : MonoBehaviour
{

    public GameObject VisiblePanel;
    public Image Icon;
    public TextMeshProUGUI TimeText;

    public bool AutoUpdate = true;
    private float mLastInternetConnection;

    void Start()
    {
        VisiblePanel.SetActive(false);
        // Real time is used, so the timer ignores Time.timeScale.
        mLastInternetConnection = Time.realtimeSinceStartup;
    }


	void Update ()
    {
        if (AutoUpdate)
        {
            RefreshData();
        }
	}

    public void RefreshData()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            float timetaken = Time.realtimeSinceStartup - mLastInternetConnection;
            // The text is truncated to whole seconds, so 12.7 seconds displays as "12s".
            if (timetaken > 10.0f)
            {
                VisiblePanel.SetActive(true);
                TimeText.SetText(string.Format("{0}s", (int) timetaken));
            }
        }
        else
        {
            mLastInternetConnection = Time.realtimeSinceStartup;
            VisiblePanel.SetActive(false);
        }
    }
}
