using UnityEngine;

public class ExpansionUX : MonoBehaviour {
    [SerializeField] public GameObject BuyableGO;
    public GameObject NotBuyableGO;
    public GameObject SelectedGO;
    private bool showSelected;

    // Use this for initialization
    private void Start() {
    }

    // Update is called once per frame
    private void Update() {
        // The tween loop starts only while it is not already running.
        if (SelectedGO.activeSelf && !showSelected) {
            StartTween();
        }
    }

    private void StartTween() {
        // Deselection ends the loop, and clearing showSelected lets the next selection restart it.
        if (!SelectedGO.activeSelf) {
            showSelected = false;
            return;
        }

        showSelected = true;

        var mat = SelectedGO.GetComponent<MeshRenderer>()
            .material; //this creates a copy
        // Alpha goes from 1 to 0 over 1.5s, then back to 1, then the loop repeats: a 3s pulse.
        LeanTween.value(gameObject, (a) =>
        {
            var c = mat.GetColor("_Color"); // careful, this is a copy.
            c.a = a;
            mat.SetColor("_Color", c);
        }, 1.0f, 0.0f, 1.5f).setOnComplete(() =>
        {
            LeanTween.value(gameObject, (a) =>
            {
                var c = mat.GetColor("_Color"); // careful, this is a copy.
                c.a = a;
                mat.SetColor("_Color", c);
            }, 0.0f, 1.0f, 1.5f).setOnComplete(StartTween);
        });
    }
}
