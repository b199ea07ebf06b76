/*
 * Sets a bool parameter, on this animator or on an animator found inside its first child, to the
 * chosen value once normalized time reaches delay percent. It can also set the opposite value on
 * state exit. A null or empty parameter name makes every callback return at once.
 */
using UnityEngine;

public class ELSANIA_Set_Boolean : StateMachineBehaviour
{
    public enum Value
    {
        True,
        False
    }
    public string parameter;
    public Value value;
    private bool val;
    [Range(0,100)]
    public float delay;
    public bool revertOnExit;
    private float time;
    private bool set;
    private bool paramExists;
    public bool child;
    private Animator anim;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || string.IsNullOrEmpty(parameter))
            return;

        // delay is a percentage of normalized time, not seconds; for example, 30 gives 0.3.
        time = delay * .01f;
        if(parameter != null)
        {
            switch (value)
            {
                case Value.True:
                    val = true;
                    break;
                case Value.False:
                    val = false;
                    break;
            }
        }

        set = false;

        if (child)
        {
            // Child mode needs at least one child; the target animator is looked for from that
            // child downwards.
            var activ = animator.transform.GetChild(0);
            if(activ == null)
                return;
            anim = activ.gameObject.GetComponentInChildren<Animator>();
        }
        else
            anim = animator;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || string.IsNullOrEmpty(parameter))
            return;

        // normalizedTime is not wrapped, so in a looping state the value is set once per entry.
        if (!set && stateInfo.normalizedTime >= time)
        {
            anim.SetBool(parameter, val);
            set = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || string.IsNullOrEmpty(parameter))
            return;

        // The revert writes the opposite of value, not whatever the parameter held before entry;
        // for example, value True leaves it false after exit.
        if (revertOnExit)
        {
            if (val)
            {
                anim.SetBool(parameter, false);
            }
            else
            {
                anim.SetBool(parameter, true);
            }
        }
    }

}
