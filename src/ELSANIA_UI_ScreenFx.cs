using UnityEngine;
/// <summary>
/// Plays a particle system effect in the ScreenFx container when the Animator component enters this state.
/// </summary>
public class ELSANIA_UI_ScreenFx : StateMachineBehaviour {
    public GameObject screenFx;
    public Spell spell;
    private Transform fxParent;
    private ParticleSystem fx;

    #region Nested Structures
    /// <summary>
    /// Supported spell FX. Indicies must match the children of the ScreenFx container.
    /// </summary>
    public enum Spell {
        Zeus_Thunderbolt,
        Hades_Undead,
        Blizzard
    }
    #endregion

    #region Unity Functions
    /// <summary>
    /// Each guard returns silently when the battle UX or its overlay dialog is not up.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (animator == null) {
            return;
        }

        var standardUX = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBattleModeUX;

        if (standardUX == null) {
            return;
        }

        BattleOverlay battleOverlayDlg = UIManager.Instance.GetTopDialog<BattleOverlay>();
        if (battleOverlayDlg == null) {
            return;
        }

        screenFx = battleOverlayDlg.ScreenFx;

        // The enum value doubles as the child index, so a spell without a matching child under
        // ScreenFx is skipped.
        if (screenFx.transform.childCount <= (int)spell) {
            return;
        }

        fxParent = screenFx.transform.GetChild((int)spell);
        fx = fxParent.GetComponentInChildren<ParticleSystem>();

        //Screen effect itself:
        fxParent.gameObject.SetActive(true);
        if (fx != null) {
            fx.Play();
        }   
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (animator == null) {
            return;
        }

        // Only the particles stop; the child activated on enter stays active, and fx is whatever
        // the last full enter found.
        if (fx != null) {
            fx.Stop();
        }              
    }
    #endregion
}
