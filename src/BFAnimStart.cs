/*
 * Applies animator parameters that were queued on a unit's UX object when an animator state is
 * entered, and picks a random integer for another state. BFAnimStart finds the visual on the
 * animator's parent and takes the pending ParamData from its UX object. It sets that data's
 * booleans, then its triggers, and skips names the controller lacks. ParamData is filled
 * beforehand through chained Add calls.
 */
using UnityEngine;
using EVVONEX;
using System.Collections.Generic;


public class BFAnimStart : StateMachineBehaviour
{
    override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // The animator is expected on a direct child of the object that carries
        // RTSBaseObjectVisual.
        GameObject rootGO = animator.transform.parent.gameObject;
        var vis = rootGO.GetComponent<RTSBaseObjectVisual>();
        if ( vis == null )
        {
            UnityEngine.Debug.LogWarningFormat( rootGO, "{0} has no Visual component?", rootGO );
            return;
        }

        if ( vis.UXObject == null )
            return;

        var pd = vis.UXObject.AnimStartParams;
        // The data is cleared before it is applied, so the queued parameters are used once and a
        // later state entry finds null and does nothing.
        vis.UXObject.AnimStartParams = null;

        if ( pd == null )
            return;
        
        if (pd.Booleans != null)
        {
            foreach ( var kvp in pd.Booleans )
            {
                // Parameters missing from this controller are skipped silently instead of being
                // set.
                if ( ELSANIA_Prefab.HasParameter( animator, BFAnimatorUtils.StringToHash( kvp.Key ) ) )
                {
                    animator.SetBool( kvp.Key, kvp.Value );
                }
            }
        }
        if ( pd.Triggers != null)
        {
            foreach ( var t in pd.Triggers )
            {
                if ( ELSANIA_Prefab.HasParameter( animator, BFAnimatorUtils.StringToHash( t ) ) )
                {
                    animator.SetTrigger( t );
                }
            }
        }
    }

    public sealed class ParamData
    {
        public ParamData()
        {
        }

        /// <summary>
        /// True when neither collection holds entries, whether it is null or empty.
        /// </summary>
        public bool IsEmpty { get { return (Booleans == null || Booleans.Count == 0) && (Triggers == null || Triggers.Count == 0) ; } }

        public ParamData AddTrigger( string t )
        {
            if ( Triggers == null )
            {
                Triggers = new List<string>();
            }
            Triggers.Add( t );
            return this;
        }

        public ParamData AddBoolean( string t, bool value )
        {
            if ( Booleans == null )
            {
                Booleans = new Dictionary<string, bool>();
            }
            // Indexer assignment means a repeated name keeps its last value, while AddTrigger lets
            // the same trigger be added twice.
            Booleans[t] = value;
            return this;
        }

        public Dictionary<string, bool> Booleans = null;		
        public List<string> Triggers = null;
    }
}


public class BFRandom : StateMachineBehaviour
{
    public int Min = 0;
    public int Max = 10;

    public static readonly int cAnimIdRandom = BFAnimatorUtils.StringToHash( "Random" );

    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Integer Random.Range excludes its upper bound, so Max + 1 makes Max reachable: the
        // defaults give 0 to 10 inclusive.
        int r = Random.Range( Min, Max + 1 );
        animator.SetInteger( cAnimIdRandom, r );
    }
    

}
