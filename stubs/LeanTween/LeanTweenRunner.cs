// Part of the LeanTween stand-in: the hidden behaviour whose Update advances every tween each frame.
using UnityEngine;

/// <summary>
/// Lives on a hidden object that LeanTween creates on first use; ticks the tweens with Time.deltaTime.
/// </summary>
internal sealed class LeanTweenRunner : MonoBehaviour
{
    private void Update()
    {
        LeanTween.Update(Time.deltaTime);
    }
}
