/*
 * Throws a spinning object in a random horizontal direction, then moves it each frame by a
 * velocity that friction shrinks and gravity pulls down, bouncing it off the y = 0 plane. After
 * its lifetime runs out, or when Fade is set, it fades out through a LeanTween alpha tween and
 * then destroys itself.
 */
using UnityEngine;

public class CoinDoober : MonoBehaviour {
    public Vector3 Velocity;

    public float HorizontalSpeed = 0.1f, VerticalSpeed = 0.5f;
    public float RotationSpeed = 5f;

    public float FadeTime = 0.5f;

    public float FrictionCoeff = 0.98f;
    public float Gravity = -0.02f;

    public float Angle;

    public float Lifetime = 1.5f;
    public bool Fade = false;
    bool _fading;
    public float Delay = 0f;

    void Start() {
        // The integer overload gives a whole-degree angle from 0 to 359.
        var angle = Random.Range(0, 360);
        // For example, at 90 degrees the defaults give about (0, 0.5, 0.1).
        Velocity = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad) * HorizontalSpeed, VerticalSpeed,
            Mathf.Sin(angle * Mathf.Deg2Rad) * HorizontalSpeed);
    }

    public void PublicUpdate() {
        if (gameObject.activeSelf) {
            return;
        }
        Delay -= Time.deltaTime;
        if (Delay <= 0.0f) {
            gameObject.SetActive(true);
        }
        Update();
    }

    void Update() {
        gameObject.transform.Rotate(Vector3.up, RotationSpeed);
        gameObject.transform.position += Velocity;
        // Friction is applied before gravity, so with the defaults an upward speed of 0.5 becomes
        // 0.49 and then 0.47.
        Velocity *= FrictionCoeff;
        Velocity.y += Gravity;

        if (gameObject.transform.position.y <= 0.0f) {
            var pos = gameObject.transform.position;
            pos.y = 0.0f;
            gameObject.transform.position = pos;
            // Flipping the sign keeps the full vertical speed, so friction is the only damping on
            // each bounce.
            Velocity.y *= -1f; //bounce
        }

        // Once Lifetime drops below zero, counting stops, and _fading keeps the timeout from
        // starting a second fade.
        if (Lifetime >= 0.0f) {
            Lifetime -= Time.deltaTime;
            // Setting Fade from outside starts the fade early, and clearing it makes that happen
            // only once.
            if (Fade || (Lifetime <= 0.0f && !_fading)) {
                Fade = false;
                FadeOut();
            }
        }
    }

    public void FadeOut() {
        _fading = true;
        LeanTween.alpha(gameObject, 0.0f, FadeTime).onComplete += FadeComplete;
    }

    void FadeComplete() {
        LeanTween.cancel(gameObject);
        Destroy(gameObject);
    }
}
