/*
 * Static helpers used by the state-machine behaviours. They cover animator parameter lookups and
 * child searches as extension methods, and lookup of effect prefabs and materials through the
 * object's RTSBaseObjectVisual and the asset cache. They also cover spawning effects at a bone and
 * LeanTween-driven building, rubble, movement, random transform and emission effects. Tween
 * helpers return at once and let LeanTween apply the change over later frames; delayed variants
 * run their work inside a LeanTween delayed call.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class ELSANIA_Prefab
{
    #region Assistant Functions
    /// <summary>
    /// Returns false for an inactive or disabled animator without looking at its parameters.
    /// Otherwise it scans every parameter for one whose name hash equals paramId, as made by
    /// Animator.StringToHash, and keeps scanning after a match.
    /// </summary>
    public static bool HasParameter(this Animator animator, int paramId)
    {
        bool hasParam = false;
        if (!animator.isActiveAndEnabled)
        {
            return false;
        }
        for (int i = 0; i < animator.parameterCount; i++)
        {
            if (animator.GetParameter(i).nameHash == paramId)
                hasParam = true;
        }
        return hasParam;
    }

    /// <summary>
    /// Collects the name hashes of every parameter; a null or uninitialized animator gives an empty
    /// set, not null.
    /// </summary>
    public static HashSet<int> GetParameters(this Animator animator) {
        HashSet<int> out_param = new HashSet<int>();
        if (animator != null && animator.isInitialized)
        {
            for (int i = 0; i < animator.parameterCount; i++)
            {
                out_param.Add(animator.GetParameter(i).nameHash);
            }
        }
        return out_param;
    }
    /// <summary>
    /// Depth-first search: checks the direct children by name through Transform.Find, then recurses
    /// into each child in order, returning the first match or null if none is found.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        var result = parent.Find(name);
        if (result != null)
            return result;
        foreach (Transform child in parent)
        {
            result = child.FindDeepChild(name);
            if (result != null)
                return result;
        }
        return null;
    }

    /// <summary>
    /// Matches names by case-sensitive substring over the parent itself and its active descendants;
    /// GetComponentsInChildren without includeInactive leaves inactive ones out.
    /// </summary>
    public static Transform[] FindChildrenContainingName(this Transform parent, string name)
    {
        List<Transform> output = new List<Transform>();
        Transform[] parentTransforms = parent.GetComponentsInChildren<Transform>();
        foreach (Transform child in parentTransforms)
        {
            if (child.name.Contains(name))
            {
                output.Add(child);
            }
        }
        return output.ToArray();
    }
    #endregion

    #region FX Spawn
    /// <summary>
    /// Resolves an effect key to a prefab through a chain: the visual on the animator or an
    /// ancestor, its UXObject's ProtoUx, that ProtoUx's prefab name for the key, and then the asset
    /// cache. Any missing link returns null, so callers must handle null.
    /// </summary>
    public static GameObject GetFXPrefab(Animator animator, string key)
    {
        if (animator == null || string.IsNullOrEmpty(key))
            return null;
        
        RTSBaseObjectVisual visual = animator.GetComponentInParent<RTSBaseObjectVisual>();
        if (visual == null)
            return null;
        
        if (visual.UXObject == null || visual.UXObject.ProtoUx == null)
            return null;
        
        string prefabName = visual.UXObject.ProtoUx.GetFXPrefabName(key);
        if (string.IsNullOrEmpty(prefabName))
            return null;

        return global::UxManager.AssetCaches.GetAsset<GameObject>(prefabName);
    }
    
    /// <summary>
    /// Follows the same chain as GetFXPrefab, but looks up the material name for the key and loads
    /// a Material.
    /// </summary>
    public static Material GetFXMaterial(Animator animator, string key)
    {
        if (animator == null || string.IsNullOrEmpty(key))
            return null;
        
        RTSBaseObjectVisual visual = animator.GetComponentInParent<RTSBaseObjectVisual>();
        if (visual == null)
            return null;

        if (visual.UXObject == null || visual.UXObject.ProtoUx == null)
            return null;

        string prefabName = visual.UXObject.ProtoUx.GetFXMaterialName(key);
        if (string.IsNullOrEmpty(prefabName))
            return null;

        return global::UxManager.AssetCaches.GetAsset<Material>(prefabName);
    }

    /// <summary>
    /// Instantiates fxPrefab at the bone's world position, with either no rotation or the bone's
    /// world rotation. With parent set, the effect is attached to the bone at zero local offset;
    /// otherwise it goes under the bone's root and keeps its world placement. constrainToFloor then
    /// sets its world Y to 0.
    /// </summary>
    public static GameObject Spawn(GameObject fxPrefab, GameObject bone, bool parent, bool ignoreBoneRotation, bool constrainToFloor, bool ignoreBoneScale = true)
    {
        Vector3 p = bone.transform.position;
        // Both branches overwrite this value before it is used.
        Quaternion r = new Quaternion();
        if (ignoreBoneRotation)
            r = Quaternion.identity;
        else
        {
            r.eulerAngles = bone.transform.eulerAngles;
        }

        GameObject fx = MonoBehaviour.Instantiate(fxPrefab, p, r);
        if (parent)
        {
            // Keeping the world pose also keeps the prefab's world scale against the bone's scale;
            // zeroing localPosition then puts the effect at the bone's origin.
            fx.transform.SetParent(bone.transform, true);
            fx.transform.localPosition = Vector3.zero;
            // When ignoreBoneScale is false, the prefab's own local scale is restored, so the
            // bone's scale applies on top of it.
            if (!ignoreBoneScale)
                fx.transform.localScale = fxPrefab.transform.localScale;
        }
        else
            fx.transform.SetParent(bone.transform.root, true);
        if(constrainToFloor)
            fx.transform.position = new Vector3(fx.transform.position.x, 0, fx.transform.position.z);
        return fx;
    }

    /// <summary>
    /// Schedules Spawn after time seconds, with ignoreBoneScale left at its default; the bone is
    /// checked when the call fires.
    /// </summary>
    public static GameObject DelayedSpawn(float time, GameObject fxPrefab, GameObject bone, bool parent, bool ignoreBoneRotation, bool constrainToFloor)
    {
        GameObject fxInstance = null;
        LeanTween.delayedCall(time, f => {
            if (bone == null) //Can happend with destroyed catapults for example
                return;
            fxInstance = Spawn(fxPrefab, bone, parent, ignoreBoneRotation, constrainToFloor);
        });

        return fxInstance;
    }
    #endregion

    #region Building

    /// <summary>
    /// Tweens the X rotation to rot with an ease-out and the local Y to pos with an ease-in, both
    /// over the same time.
    /// </summary>
    public static void MoveRotate(Transform building, float rot, float pos, float time)
    {
        LeanTween.rotateX(building.gameObject, rot, time).setEase(LeanTweenType.easeOutQuad);
        LeanTween.moveLocalY(building.gameObject, pos, time).setEase(LeanTweenType.easeInQuad);
    }

    /// <summary>
    /// Creates rubble under the animator's grandparent, named after the animator's parent, at
    /// trans's X and Z but at world Y -3 and zero scale. It then grows the rubble to full size and
    /// raises it to local Y 0.15 over time, or snaps it to that end state when skipTweening is set.
    /// A missing input or hierarchy level returns without spawning anything.
    /// </summary>
    public static void SpawnRubble(GameObject rubblePrefab, float time, Transform trans, Animator anim, bool zeroRotation = false, bool skipTweening = false)
    {

        if (rubblePrefab == null || trans == null || anim == null || anim.transform == null || anim.transform.parent == null || anim.transform.parent.parent == null)
            return;

        Vector3 pos = trans.position;
        GameObject rubbleInstance = GameObject.Instantiate(rubblePrefab);
        if(rubbleInstance == null || rubbleInstance.transform == null)
            return;

        rubbleInstance.name = anim.transform.parent.name + "_Rubble";
        rubbleInstance.transform.parent = anim.transform.parent.parent; //Put the rubble in the right place
        rubbleInstance.transform.position = new Vector3(pos.x, -3f, pos.z); //Move the rubble it's place (but under the ground)

        rubbleInstance.transform.localScale = Vector3.zero; //resize it to zero

        if (!zeroRotation)
        {
            // The integer Random.Range excludes its max, so randomRot90 is 0, 1 or 2, which gives
            // a yaw of 0, 90 or 180 degrees.
            int randomRot90 = UnityEngine.Random.Range(0, 3);
            rubbleInstance.transform.eulerAngles = new Vector3(0f, randomRot90 * 90, 0f); //Random initial rotation
        }
        else
        {
            rubbleInstance.transform.eulerAngles = Vector3.zero; 
        }

        if (!skipTweening) //Animate
        {
            LeanTween.scale(rubbleInstance.gameObject, Vector3.one, time).setEase(LeanTweenType.easeInBounce); //Resize the rubble obj
            LeanTween.moveLocalY(rubbleInstance.gameObject, 0.15f, time).setEase(LeanTweenType.easeInBounce);
        }
        else
        {
            rubbleInstance.transform.localScale = Vector3.one;
            rubbleInstance.transform.localPosition = new Vector3(rubbleInstance.transform.localPosition.x, 0.15f, rubbleInstance.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Same as the Transform overload, but with separate durations for rotation and move;
    /// ELSANIA_MoveRotate calls this one.
    /// </summary>
    public static void MoveRotate(GameObject building, float rot, float rotTime, float pos, float posTime)
    {
        LeanTween.rotateX(building, rot, rotTime).setEase(LeanTweenType.easeOutQuad);
        LeanTween.moveLocalY(building, pos, posTime).setEase(LeanTweenType.easeInQuad);
    }

    #endregion

    #region Animation Assistant

    public static void Move(GameObject obj, Vector3 pos, float posTime)
    {
        LeanTween.moveLocal(obj, pos, posTime);
    }

    public static void MoveSine(GameObject obj, float pos, float posTime)
    {
        // Tweens local X to pos with a spring ease and repeats without end (setRepeat(-1));
        // setLoopClamp restarts each repeat from the start value.
        LeanTween.moveLocalX(obj, pos, posTime).setEase(LeanTweenType.easeSpring).setLoopClamp().setRepeat(-1);
    }

    public static void RandomSize(GameObject fx, float minSize, float maxSize)
    {
        // The float Random.Range includes both ends, and the one value is used on all three axes,
        // so the scale stays uniform.
        float randomSize = UnityEngine.Random.Range(minSize, maxSize);
        fx.gameObject.transform.localScale = new Vector3(randomSize, randomSize, randomSize);
    }

    public static void RandomSizeV(GameObject obj, Vector3 minSize, Vector3 maxSize)
    {
        // Each axis is drawn on its own, so the resulting scale is in general not uniform.
        float randomSizeX = UnityEngine.Random.Range(minSize.x, maxSize.x);
        float randomSizeY = UnityEngine.Random.Range(minSize.y, maxSize.y);
        float randomSizeZ = UnityEngine.Random.Range(minSize.z, maxSize.z);
        obj.gameObject.transform.localScale = new Vector3(randomSizeX, randomSizeY, randomSizeZ);
    }

    public static void RandomPositionV(GameObject obj, Vector3 minPos, Vector3 maxPos)
    {
        float randomPosX = UnityEngine.Random.Range(minPos.x, maxPos.x);
        float randomPosY = UnityEngine.Random.Range(minPos.y, maxPos.y);
        float randomPosZ = UnityEngine.Random.Range(minPos.z, maxPos.z);
        // Sets the local position, relative to the parent, not the world position.
        obj.gameObject.transform.localPosition = new Vector3(randomPosX, randomPosY, randomPosZ);
    }

    public static void RandomRotationV(GameObject obj, Vector3 minRot, Vector3 maxRot)
    {
        float randomRotX = UnityEngine.Random.Range(minRot.x, maxRot.x);
        float randomRotY = UnityEngine.Random.Range(minRot.y, maxRot.y);
        float randomRotZ = UnityEngine.Random.Range(minRot.z, maxRot.z);
        // Sets local Euler angles, so the result is relative to the parent's rotation.
        obj.gameObject.transform.localEulerAngles = new Vector3(randomRotX, randomRotY, randomRotZ);
    }

    /// <summary>
    /// Raises the catapult to local Y height over time, then on completion drops it back to oPos
    /// over twice that time with a bouncing ease; for example, time 0.5 gives a 0.5 s rise and a 1
    /// s fall.
    /// </summary>
    public static void CatapultDeath(GameObject catapult, float height, float time, float oPos)
    {
        LeanTween.moveLocalY(catapult, height, time).setEase(LeanTweenType.easeOutCirc).setOnComplete(() => {
            LeanTween.moveLocalY(catapult, oPos, time * 2).setEase(LeanTweenType.easeOutBounce);
        });
    }

    //SHADER CHANGERS SINGLE AND MULTI


    public static void Emission(Renderer renderer, Color colorA, Color colorB, float time, int option = 0)
    {
        MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
        int emissionId = Shader.PropertyToID("_EmissionColor");
        // renderer.material gives this renderer its own material instance, so the keyword change
        // does not affect other users of the shared material.
        renderer.material.EnableKeyword("_EMISSION");
        LeanTween.value(renderer.gameObject, colorA, colorB, time)
        .setOnUpdate((Color emission) =>
        {
            // The colour goes through a property block each frame instead of being written to the
            // material.
            matBlock.SetColor(emissionId, emission);
            renderer.SetPropertyBlock(matBlock);
        }).setOnComplete(() =>
        {
            // Once the tween ends, turning the keyword off stops the emission from showing, even
            // though the block still holds colorB.
            renderer.material.DisableKeyword("_EMISSION");
        });
    }

    /// <summary>
    /// For each renderer, tweens emission from colorA to colorB over time. Afterwards it either
    /// turns emission off, or switches the material to alpha blending and fades emission, colour,
    /// tint and metallic to clear over fadeTime. With deactivate set, the renderer's object is
    /// switched off when the fade ends.
    /// </summary>
    public static void MultiEmission(Renderer[] renderers, Color colorA, Color colorB, float time, bool fadeOut, float fadeTime, bool deactivate)
    {
        MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
        int emissionColorId = Shader.PropertyToID("_EmissionColor");
        int metallicId = Shader.PropertyToID("_Metallic");
        int colorId = Shader.PropertyToID("_Color");
        int tintColorId = Shader.PropertyToID("_TintColor");
        Color clear = Color.clear;
        foreach (Renderer render in renderers)
        {
            render.material.EnableKeyword("_EMISSION");
            LeanTween.value(render.gameObject, colorA, colorB, time)
            .setOnUpdate((Color emission) =>
            {
                matBlock.SetColor(emissionColorId, emission);
                render.SetPropertyBlock(matBlock);
            }).setOnComplete(() =>
            {
                if (fadeOut)
                {
                    // These mode, blend, ZWrite, keyword and render-queue values match what
                    // Unity's Standard shader uses for its Fade rendering mode, which lets the
                    // alpha fade show.
                    render.material.SetFloat("_Mode", 2);
                    render.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    render.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    render.material.SetInt("_ZWrite", 0);
                    render.material.DisableKeyword("_ALPHATEST_ON");
                    render.material.EnableKeyword("_ALPHABLEND_ON");
                    render.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    render.material.renderQueue = 3000;

                    LeanTween.value(render.gameObject, colorB, clear, fadeTime)
                    .setOnUpdate((Color fade) =>
                    {
                        // Color.clear has alpha 0, so metallic goes from colorB's alpha down to 0
                        // over the fade.
                        matBlock.SetFloat(metallicId, fade.a);//using metalic to store the alpha value; for clouds
                        matBlock.SetColor(emissionColorId, fade);
                        matBlock.SetColor(colorId, fade);
                        matBlock.SetColor(tintColorId, fade);
                        render.SetPropertyBlock(matBlock);

                    }).setOnComplete(() =>
                    {
                        if (deactivate)
                        {
                            render.gameObject.SetActive(false);
                        }
                    });
                }
                else
                {
                    render.material.DisableKeyword("_EMISSION");
                }
            });
        }
    }
    #endregion

    #region Script WIP
    public static void SetRenderer(Renderer[] renderers, bool status, float delay)
    {
        // After delay seconds, sets enabled to status on each given renderer; an empty array does
        // nothing.
        LeanTween.delayedCall(delay, ()=>
        {
            if (renderers.Length > 0)
            {
                foreach (Renderer render in renderers)
                {
                    render.enabled = status;
                }
            }
        });
    }

    public static void Destroy(GameObject obj, float delay)
    {
        // Wraps Object.Destroy, with the delay given in seconds.
        GameObject.Destroy(obj, delay);
    }
#endregion
}
