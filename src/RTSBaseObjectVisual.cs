using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;

/// <summary>
/// Sits on the root of a world object's instantiated asset: links it back to its UX object and
/// handles what is drawn on the asset itself (range ring, materials, tint).
/// </summary>
public class RTSBaseObjectVisual : MonoBehaviour
{
    /// <summary>
    /// Seconds a pulse tint takes to fade back to the original colours.
    /// </summary>
    private const float cPulseTintTime = 0.5f;

    /// <summary>
    /// The UX object this visual belongs to; set by RTSBaseObjectUX.SetVisual.
    /// </summary>
    public RTSBaseObjectUX UXObject { get; set; }

    /// <summary>
    /// The range ring of a building, once one of the SetBuildingRange* calls made it.
    /// </summary>
    public BuildingRangeCtrl RangeCtrl { get; private set; }

    /// <summary>
    /// The range ring's object while the visual is in battle mode, or null.
    /// </summary>
    public GameObject BuildingAttackRange { get; private set; }

    /// <summary>
    /// Area radius of the object's primary ability in world units; 0 when it has no area.
    /// </summary>
    public float GetAbilityRadius()
    {
        if (UXObject == null || UXObject.ProtoUnit == null)
        {
            return 0.0f;
        }

        ProtoAbility ability = UXObject.ProtoUnit.PrimaryAbility;
        ProtoAbilityEffect rootEffect = ability != null ? ability.RootEffect : null;
        if (rootEffect == null || rootEffect.Radius <= FixedPointNumber.Zero)
        {
            return 0.0f;
        }

        return rootEffect.Radius.ToFloat() * SimToWorldScale();
    }

    /// <summary>
    /// Readies the range ring for the town (hidden until a screen shows it).
    /// </summary>
    public void SetBuildingRangeBuildMode()
    {
        if (SetupRangeCtrl())
        {
            RangeCtrl.gameObject.SetActive(false);
        }

        BuildingAttackRange = null;
    }

    /// <summary>
    /// Readies the range ring for battle, where the overlay shows and hides it as BuildingAttackRange.
    /// </summary>
    public void SetBuildingRangeBattleMode()
    {
        if (SetupRangeCtrl())
        {
            RangeCtrl.gameObject.SetActive(false);
            BuildingAttackRange = RangeCtrl.gameObject;
        }
        else
        {
            BuildingAttackRange = null;
        }
    }

    /// <summary>
    /// The object is no longer selected: its range ring goes away.
    /// </summary>
    public void OnObjectDeselected()
    {
        if (RangeCtrl != null)
        {
            RangeCtrl.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Gives a defending building its materials: the first slot of each renderer takes diffuse,
    /// further slots take specular (diffuse when there is none).
    /// </summary>
    public void SetBuildingMaterial(Material diffuse, Material specular)
    {
        if (diffuse == null)
        {
            return;
        }

        foreach (Renderer meshRenderer in GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = meshRenderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = (i == 0 || specular == null) ? diffuse : specular;
            }
            meshRenderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// Gives every renderer of a defending unit the one material.
    /// </summary>
    public void SetUnitMaterial(Material material)
    {
        if (material == null)
        {
            return;
        }

        foreach (Renderer meshRenderer in GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = meshRenderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = material;
            }
            meshRenderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// Flashes the character's materials to tint and fades them back to their own colours.
    /// </summary>
    public void CharacterPulseTint(Color tint)
    {
        List<Material> materials = new List<Material>();
        List<Color> originals = new List<Color>();
        foreach (Renderer meshRenderer in GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material material in meshRenderer.materials)
            {
                if (material != null)
                {
                    materials.Add(material);
                    originals.Add(material.color);
                }
            }
        }

        LeanTween.value(gameObject, t =>
        {
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].color = Color.Lerp(tint, originals[i], t);
            }
        }, 0.0f, 1.0f, cPulseTintTime);
    }

    /// <summary>
    /// Finds the building's range ring on the asset and sizes it from the unit's attack range, or
    /// sets the pattern shape the building UX names. False when the asset has no ring.
    /// </summary>
    private bool SetupRangeCtrl()
    {
        if (RangeCtrl == null)
        {
            RangeCtrl = GetComponentInChildren<BuildingRangeCtrl>(true);
        }

        if (RangeCtrl == null || UXObject == null)
        {
            return false;
        }

        ProtoBuildingUx buildingUx = UXObject.ProtoBuildingUx;
        if (buildingUx != null && !string.IsNullOrEmpty(buildingUx.ShapeRange))
        {
            RangeCtrl.SetShape(buildingUx.ShapeRange.GetHashCode());
        }
        else if (UXObject.ProtoUnit != null)
        {
            FixedPointNumber minRange;
            FixedPointNumber maxRange;
            UXObject.ProtoUnit.GetAttackRange(out minRange, out maxRange);
            float scale = SimToWorldScale();
            RangeCtrl.SetRange(maxRange.ToFloat() * scale, minRange.ToFloat() * scale);
        }

        return true;
    }

    /// <summary>
    /// World units per sim unit of the terrain the object stands on.
    /// </summary>
    private float SimToWorldScale()
    {
        RTSBaseModeUX mode = UXObject != null ? UXObject.BaseModeUX : null;
        if (mode == null || mode.TerrainVisual == null)
        {
            return 1.0f;
        }

        return mode.TerrainVisual.SimUnitsToWorldUnitsScale1D;
    }
}
