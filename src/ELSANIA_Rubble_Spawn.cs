/*
 * On state entry, picks a rubble prefab key from the current god's name and fetches that prefab
 * for the animator. After Delay seconds it spawns rubble either at the animator itself or at every
 * active child whose name holds the chosen bone name. After each spawn it finds the rubble by the
 * animator's parent name plus "_Rubble". For defense buildings, it then replaces Greek diffuse and
 * specular materials with assets from the cache.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

public class ELSANIA_Rubble_Spawn : StateMachineBehaviour
{
    public enum Bone
    {
        launch,
        weapon_trail
    };

    public bool DynamicBuilding;
    public Bone bone;
    public float Delay;

    [Tooltip("Time to translate in Y")]
    public float time;

    public bool zeroRotation;

    private Animator anim;

    private string currentGod;
    private string rubblePrefabKey;

    private GameObject prefab;
    private GameObject rubbleObj;

    public bool _isDefenseBldg;

    public bool skipTweening;

    [Header("Prefab Instance")]
    public string zeusRubbleKey = "RubbleZeus";
    public string hadesRubbleKey = "RubbleHades";
    public string athenaRubbleKey = "RubbleAthena";
    public string aresRubbleKey = "RubbleAres";
    public string poseidonRubbleKey = "RubblePoseidon";

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }
        anim = animator;

        ProtoGod godProto;
        // The active UX decides where the god comes from. An RTSBuildModeUX reads the builder's
        // current god, and anything else reads the generated battle's defender.
        var buildUX = Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
        if (buildUX == null)
        {
            godProto = Anvil.BattleSim.GeneratedBattle.DefenderGod;
        }
        else
        {
            godProto = Anvil.BuilderSim.GetCurrentGod();
        }
        
        // A null god falls back to "zeus". The switch is case-sensitive and sends any unlisted
        // name to the zeus key, so "Zeus" with a capital also takes the default branch.
        currentGod = godProto != null ? godProto.Name : "zeus";

        switch (currentGod)
        {
            case "zeus":
                rubblePrefabKey = zeusRubbleKey;
                break;
            case "hades":
                rubblePrefabKey = hadesRubbleKey;
                break;
            case "athena":
                rubblePrefabKey = athenaRubbleKey;
                break;
            case "ares":
                rubblePrefabKey = aresRubbleKey;
                break;
            case "poseidon":
                rubblePrefabKey = poseidonRubbleKey;
                break;
            default:
                rubblePrefabKey = zeusRubbleKey;
                break;
        }

        prefab = ELSANIA_Prefab.GetFXPrefab(anim, rubblePrefabKey);
        if (prefab == null)
        {
            return;
        }

        //Get the GameObject at the attach point
        if (!DynamicBuilding)
        {
            LeanTween.delayedCall(Delay, () =>
            {
                // The behaviour can be destroyed before the delay ends. Unity's overloaded ==
                // makes this test true in that case, and the spawn is skipped.
                if (this == null)
                {
                    return;
                }

                SpawnRubble();
            });
        }
        else
        {
            LeanTween.delayedCall(Delay, () =>
            {
                if (this == null)
                {
                    return;
                }

                MultiSpawn();
            });
        }
    }

    void MultiSpawn()
    {
        // The enum value's name is the search text: "launch" or "weapon_trail".
        var attachPointName = bone.ToString();

        Transform trans = anim.gameObject.transform;

        // Searches two levels, first each direct child's own children and then the child itself. A
        // matching name at both levels spawns rubble at each match.
        for (int i = 0; i < trans.childCount; i++)
        {
            Transform parentChild = trans.transform.GetChild(i);
            
            if (parentChild.transform.childCount != 0)
            {
                for (int j = 0; j < parentChild.childCount; j++)
                {
                    Transform child = parentChild.transform.GetChild(j);

                    if (child.name.Contains(attachPointName) && child.gameObject.activeInHierarchy )
                    {
                        ELSANIA_Prefab.SpawnRubble(prefab, time, child.transform, anim, zeroRotation, skipTweening);

                        // The lookup repeats after every spawn. With several matches, rubbleObj
                        // holds whatever Find returns for the shared name at that moment.
                        rubbleObj = GameObject.Find(anim.transform.parent.name + "_Rubble");

                        if (_isDefenseBldg == true)
                        {
                            SetRubbleMat(rubbleObj);
                        }
                    }
                }
            }

            if (parentChild.name.Contains(attachPointName) && parentChild.gameObject.activeInHierarchy)
            {
                ELSANIA_Prefab.SpawnRubble(prefab, time, parentChild.transform, anim, zeroRotation, skipTweening);

                rubbleObj = GameObject.Find(anim.transform.parent.name + "_Rubble");

                if (_isDefenseBldg == true)
                {
                    SetRubbleMat(rubbleObj);
                }
            }
        }


    }//MultiSpawn

    void SpawnRubble()
    {
        ELSANIA_Prefab.SpawnRubble(prefab, time, anim.transform, anim, zeroRotation, skipTweening);

        rubbleObj = GameObject.Find(anim.transform.parent.name + "_Rubble");

        if (_isDefenseBldg == true)
        {
            SetRubbleMat(rubbleObj);
        }
    }

    void SetRubbleMat(GameObject obj)
    {
        var GreekDiffuse = UxManager.AssetCaches.GetAsset<Material>("Atlas/Greek_00R_Red_DF");
        var GreekSpecular = UxManager.AssetCaches.GetAsset<Material>("Atlas/Greek_00R_Red_SP");

        // Passing true includes renderers on inactive children.
        var RDrenderers = obj.GetComponentsInChildren<Renderer>(true);

        for (int i = 0; i < RDrenderers.Length; ++i)
        {
            // Particle renderers are left alone; only other renderer types get their materials
            // swapped.
            if (RDrenderers[i].GetType() != typeof(ParticleSystemRenderer))
            { 
            var preMat = RDrenderers[i].sharedMaterial;

            // A renderer without a material ends the whole pass, so every renderer after it keeps
            // its material.
            if (preMat == null)
            {
                return;
            }

            // Material names are matched by substring. A name holding "Greek" and "DF" gets the
            // diffuse asset, and one holding "Greek" and "SP" gets the specular asset. A name
            // holding both tags takes the diffuse branch.
            if (preMat.name.Contains("Greek") && preMat.name.Contains("DF"))
            {
                RDrenderers[i].sharedMaterial = GreekDiffuse;
            }
            else if (preMat.name.Contains("Greek") && preMat.name.Contains("SP"))
            {
                RDrenderers[i].sharedMaterial = GreekSpecular;
            }
            }
        }
    }
}
