/*
 * On enable, moves this UI effect under the ScreenFx of the top BattleOverlay dialog and fades its
 * CanvasGroup in over 0.2 seconds. After Lifespan seconds it fades out over 1.5 seconds, stops
 * particle emission and destroys the object 2 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class FX_BattleOverlay : MonoBehaviour
{
	public float Lifespan;
	private CanvasGroup _Canvas;
	private ParticleSystem[] _PSys;

	void OnEnable ()
	{
		var combatDialog = UIManager.Instance.GetTopDialog<BattleOverlay>();
		if(combatDialog == null)
			return;

		var parent = combatDialog.ScreenFx.transform;
		if (parent == null)
		{
			return;
		}

		// set parent
		gameObject.GetComponent<RectTransform>().SetParent(parent);
		StartFx();
		LeanTween.delayedCall(Lifespan, EndFX);
	}

	void StartFx()
	{
		_Canvas = gameObject.GetComponentInChildren<CanvasGroup>();
		LeanTween.value(gameObject, 0f, 1f, 0.2f).setOnUpdate( (float alpha) => {
			if(_Canvas != null)
			{
				_Canvas.alpha = alpha;
			}
		});
			

		// EndFX iterates this array, so StartFx must run before it.
		_PSys = gameObject.GetComponentsInChildren<ParticleSystem> ();
	}

	void EndFX()
	{
		LeanTween.value(gameObject, 1f, 0f, 1.5f).setOnUpdate( (float alpha) => {
			if(_Canvas != null)
			{
				_Canvas.alpha = alpha;
			}
		});
			
		for (int i = 0; i < _PSys.Length; i++) 
		{
			_PSys[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
		
		Destroy(gameObject, 2f);
	}
}
