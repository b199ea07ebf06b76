/*
 * Ping-pongs a CanvasGroup's alpha between two bounds; t rises by Speed per second, so the default
 * 0.1 takes ten seconds per leg.
 */
using UnityEngine;

[RequireComponent( typeof( CanvasGroup ) )]
public class BFRandomFader : MonoBehaviour
{
  public float MinOpacity;
  public float MaxOpacity = 1f;
  public float Speed = .1f;
  private CanvasGroup _canvasGroup;
  private float t;
  private bool increase;

  private void Awake()
  {
    _canvasGroup = GetComponent<CanvasGroup>();
  }

  private void Update()
  {
    _canvasGroup.alpha = Mathf.Lerp( MinOpacity, MaxOpacity, t );
    t += Speed * Time.deltaTime;

    if (t > 1)
    {
      // Swapping the bounds reverses direction while t restarts from 0.
      float temp = MaxOpacity;
      MaxOpacity = MinOpacity;
      MinOpacity = temp;
       t = 0f;
    }
  }

}
