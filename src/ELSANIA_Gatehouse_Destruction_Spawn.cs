/*
 * On state entry, looks up as many as four destruction effect prefabs by key, one for each compass
 * quadrant. After Delay seconds it spawns each one onto the matching gatehouse child of the
 * animator's object. If none of the four keys yields a prefab, nothing is scheduled. MultiSpawn
 * reads the animator and the prefabs from fields set in OnStateEnter, so the delayed call uses
 * whatever those fields hold when it fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class ELSANIA_Gatehouse_Destruction_Spawn : StateMachineBehaviour 
{
    [Header("Prefab Instance")]
    public string neDestructionKey = "DeathNE";
    public string nwDestructionKey = "DeathNW";
    public string seDestructionKey = "DeathSE";
    public string swDestructionKey = "DeathSW";

    public float Delay;

    private Animator anim;

    private GameObject nwPrefab;
    private GameObject nePrefab;
    private GameObject swPrefab;
    private GameObject sePrefab;

    private GameObject prefab;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }
        anim = animator;

        nwPrefab = ELSANIA_Prefab.GetFXPrefab(anim, nwDestructionKey);
        nePrefab = ELSANIA_Prefab.GetFXPrefab(anim, neDestructionKey);
        swPrefab = ELSANIA_Prefab.GetFXPrefab(anim, swDestructionKey);
        sePrefab = ELSANIA_Prefab.GetFXPrefab(anim, seDestructionKey);

        if (nwPrefab == null 
            && nePrefab == null 
            && swPrefab == null 
            && sePrefab == null)
        {
            return;
        }

        // MultiSpawn runs through LeanTween after Delay seconds, not during this callback.
        LeanTween.delayedCall(Delay, MultiSpawn);
    }

    void MultiSpawn()
    {
        Transform trans = anim.gameObject.transform;
        List<string> quadrants = new List<string>
                    {
                        "NW",
                        "NE",
                        "SW",
                        "SE"
                    };
        prefab = null;

        // Every child is checked against all four tags, so a name that holds more than one tag
        // spawns once per tag. Example: an active child named "Gatehouse_NW" matches only "NW" and
        // gets nwPrefab.
        for (int i = 0; i < trans.childCount; i++)
        {
            for (int j = 0; j < quadrants.Count; j++)
            {
                Transform child = trans.GetChild(i);

                if (child.name.Contains("Gatehouse") 
                    && child.name.Contains(quadrants[j].ToString()) 
                    && child.gameObject.activeSelf)
                {
                    switch (quadrants[j])
                    {
                        case "NW":
                            prefab = nwPrefab;
                            break;
                        case "NE":
                            prefab = nePrefab;
                            break;
                        case "SW":
                            prefab = swPrefab;
                            break;
                        case "SE":
                            prefab = sePrefab;
                            break;
                        default:
                            prefab = null;
                            break;
                    }

                    // A quadrant whose key found no prefab is skipped, and the other quadrants
                    // still spawn.
                    if (prefab != null)
                    {
                        ELSANIA_Prefab.Spawn(prefab, child.gameObject, false, true, false, true);
                    }
                }
            }
        }
    }
}
