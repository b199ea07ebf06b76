/*
 * At start, asks the build-mode overlay to show its letterbox, but only when the active UX is
 * RTSBuildModeUX and has a letterbox.
 */
using EVVONEX.UX.RTS;
using UnityEngine;

public class FX_Letterbox : MonoBehaviour
{
	public float fadeIn;
	public float fadeOut;
	public float duration;

	private void Start()
	{

		RTSBuildModeUX RTSUX = EVVONEX.Anvil.Anvil.ActiveUX as RTSBuildModeUX;
		if (RTSUX == null)
		{
			return;
		}

		var letterbox = RTSUX.BuilderOverlay.LetterBox;
		if (letterbox == null)
		{
			return;
		}

		RTSUX.BuilderOverlay.ShowLetterbox(fadeIn, duration, fadeOut);
	}
}
