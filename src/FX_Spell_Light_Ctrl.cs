/*
 * On start in battle mode, sends spell lighting to two places. The terrain light's animator gets
 * the spell number and a StartSpell trigger, and the optional local light's animator gets the
 * spell number. Each animator's Spell value is set back to 0 after a short delay. A local light
 * without an animator instead gets a scripted intensity pulse that rises to maxIntensity and falls
 * back over duration.
 */
using EVVONEX.Anvil;
using UnityEngine;

public class FX_Spell_Light_Ctrl : MonoBehaviour {

    public int spellID;
    public Light omniLight;
    public Color lightColor;

    [Range(0, 8)]
    public float maxIntensity;
    public float duration;

    private Light rLight;
    private Animator rAnim;
    private Animator omniAnim;

    void Start()
    {
        if (Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBattleModeUX == null)
        {
            return;
        }

        if (Anvil.ActiveUX.TerrainVisual == null)
        {
            return;
        }

        rLight = Anvil.ActiveUX.TerrainVisual.ActiveLight;
        if (rLight != null)
        {
            rAnim = rLight.GetComponent<Animator>();
            // A spellID of 0 or less leaves the terrain light untouched, but the local light's
            // animator still receives the value.
            if (rAnim != null && spellID > 0)
            {
                rAnim.SetInteger("Spell", spellID);
                rAnim.SetTrigger("StartSpell");

                // Reset clears both animators. Whichever delayed call fires first, at 0.1 s or 0.5
                // s, sets both Spell values to 0.
                LeanTween.delayedCall(0.5f, () =>
                {
                    if (this == null)
                    {
                        return;
                    }

                    Reset();
                });
            }
        }

        if (omniLight != null)
        {
            omniAnim = omniLight.GetComponent<Animator>();
            if (omniAnim != null)
            {
                omniAnim.SetInteger("Spell", spellID);

                LeanTween.delayedCall(0.1f, () =>
                {
                    if (this == null)
                    {
                        return;
                    }

                    Reset();
                });
            }
            else
            {
                // Reached only when the local light has no Animator.
                animLight();
            }
        }
    }

    void Reset()
    {
        if (rAnim != null)
        {
            rAnim.SetInteger("Spell", 0);
        }

        if (omniAnim != null)
        {
            omniAnim.SetInteger("Spell", 0);
        }
    }
    void animLight()
    {
        omniLight.color = lightColor;
        LeanTween.value(omniLight.gameObject, (float a) => { omniLight.intensity = a; }, 0f, maxIntensity, duration * 0.5f)
                 .setOnComplete(() => { LeanTween.value(omniLight.gameObject, (float a) => { omniLight.intensity = a; }, maxIntensity, 0f, duration * 0.5f); });
    }

}
