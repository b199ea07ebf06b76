/*
 * Fills a progress toast's title, its "completed/needed" count and an optional sprite from fields
 * set before Start runs, and hides the image object when no sprite ends up assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestProgressToaster : MonoBehaviour {
    [HideInInspector]
    public string Title;
    [HideInInspector]
    public string ImageName;
    [HideInInspector]
    public int NumCompleted;
    [HideInInspector]
    public int NumNeeded;

    public Text TitleText;
    public Image ProgressImage;
    public Text ProgressText;

    private void Start() {
        TitleText.text = Title;
        ProgressText.text = string.Format("{0}/{1}", NumCompleted, NumNeeded);

        if (!string.IsNullOrEmpty(ImageName)) {
            var sprite = UIManager.GetUISpriteByName(ImageName);

            if (sprite != null) {
                ProgressImage.sprite = sprite;
            }
        }

        // A sprite already set on the Image stays visible when the name is empty or the lookup
        // returns null.
        if (ProgressImage.sprite == null) {
            ProgressImage.gameObject.SetActive(false);
        }
    }

    [System.Obsolete("not used")]
    public void OnAnimComplete() {
        Destroy(gameObject);
    }
}
