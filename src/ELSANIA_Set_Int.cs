/*
 * On entering the state, sets an int parameter to value, or adds value to its current value when
 * add is set. Nothing changes unless the animator is active and has that parameter.
 */
using UnityEngine;

public class ELSANIA_Set_Int : StateMachineBehaviour
{
    public string parameter;
    public bool add;
    public int value;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (parameter != null && animator != null)
        {
            int parameterHash = Animator.StringToHash(parameter);
            // HasParameter returns false for an inactive or disabled animator, so no value is
            // written then.
            if (ELSANIA_Prefab.HasParameter(animator, parameterHash))
            {
                if (add)
                {
                    int newValue = animator.GetInteger(parameterHash) + value;
                    animator.SetInteger(parameterHash, newValue);
                }
                else
                {
                    animator.SetInteger(parameterHash, value);
                }
            }
        }
    }
}
