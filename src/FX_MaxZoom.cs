/*
 * Shows or hides a named descendant effect. ShowFx activates it and calls ShowFx(1.5f) on each
 * FX_ScreenFx below it, while HideAndDeactivate only calls HideFx(1.0f) and leaves the object
 * active.
 */
using EVVONEX.Core;
using EVVONEX.UX.RTS;
using UnityEngine;

public class FX_MaxZoom : MonoBehaviour
{
	private void Start()
	{
		RTSBuildModeUX RTSUX = EVVONEX.Anvil.Anvil.ActiveUX as RTSBuildModeUX;
		if (RTSUX == null)
		{
			return;
		}
	}

	public void ShowFx(string currentGod)
	{
		GameObject fx = transform.Find(currentGod, true);

		if (fx != null)
		{
			// Activating first matters because GetComponentsInChildren skips inactive objects by
			// default.
			fx.SetActive(true);
			var fxs = fx.GetComponentsInChildren<FX_ScreenFx>();
			if (fxs.Length > 0)
			{
				for (int i = 0; i < fxs.Length; i++)
				{
				    fxs[i].ShowFx(1.5f);
				}
			}
		}
	}

	public void HideAndDeactivate(string currentGod)
	{
		GameObject fx = transform.Find(currentGod, true);

		if (fx != null)
		{
			var fxs = fx.GetComponentsInChildren<FX_ScreenFx>();
			if (fxs.Length > 0)
			{
				for (int i = 0; i < fxs.Length; i++)
				{
				    fxs[i].HideFx(1.0f);
				}
			}
		}
	}
}
