/*
 * While the animator is in this state, swaps the defending god's normal skybox for a chest
 * background, and swaps it back on exit. OnStateEnter builds the environment object's name from
 * the god name with its first letter upper-cased, finds that object in the scene and looks up both
 * children by name. It returns before toggling anything if any lookup fails. The found objects are
 * kept in fields so OnStateExit can restore them.
 */
using UnityEngine;
using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class ELSANIA_ChestSkyboxSwitch : StateMachineBehaviour
{
    private ProtoGod _currentMapGod;
    private string _godName;
    private string _camelCaseGodName;
    private GameObject _environmentObject;
    private GameObject _skyboxObject;
    private GameObject _chestSkyboxObject;

    public override void OnStateEnter(Animator animator,
                                      AnimatorStateInfo stateInfo,
                                      int layerIndex)
    {
        _currentMapGod = Anvil.BattleSim.GeneratedBattle.DefenderGod;

        if (_currentMapGod == null)
        {
            return;
        }

        _godName = _currentMapGod.Name;
        if (string.IsNullOrEmpty(_currentMapGod.Name))
        {
            _camelCaseGodName = String.Empty;
        }
        else
        {
            // Example: a god named "ares" becomes "Ares", so the scene object searched for is
            // "Ares_01(Clone)" and the chest child is "ChestBackground_Ares_01".
            _camelCaseGodName = Char.ToUpper(_godName[0]) + _godName.Substring(1);
        }

        // Find active god object (should be parent of gameobject animator is attached to)
        _environmentObject = GameObject.Find(_camelCaseGodName + "_01(Clone)");
        if (_environmentObject == null)
        {
            return;
        }

        _skyboxObject = _environmentObject.GetNamedChild("Skybox_01");
        if (_skyboxObject == null)
        {
            return;
        }

        _chestSkyboxObject = _environmentObject.GetNamedChild("ChestBackground_" + _camelCaseGodName + "_01");
        if (_chestSkyboxObject == null)
        {
            return;
        }

        _skyboxObject.SetActive(false);
        _chestSkyboxObject.SetActive(true);
    }

    public override void OnStateExit(Animator animator,
                                     AnimatorStateInfo stateInfo,
                                     int layerIndex)
    {
        // Restores only when both objects are set. Nothing clears these fields between runs, so if
        // a later enter returns early, values from an earlier enter stay in place.
        if (_skyboxObject == null || _chestSkyboxObject == null)
        {
            return;
        }

        _skyboxObject.SetActive(true);
        _chestSkyboxObject.SetActive(false);
    }
}
