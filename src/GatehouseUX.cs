/*
 * Drives a gatehouse with four corner pieces, a launch point per corner and a gate between each
 * pair of adjacent corners. SetVisibility shows corners and only the gates whose two neighbouring
 * corners are both shown, and GetClosestLaunchPoint picks among the launch points of shown
 * corners. While the active UX is battle mode, Update checks each frame which gates have a moving
 * defender unit nearby and asks each gate to open or close. Opening tweens a gate's first two
 * children around Y. A closed request is ignored until a minimum open time has passed. OnEnable
 * sets the child animator's four gate bools according to whether build mode is active.
 */
using UnityEngine;

public class GatehouseUX : MonoBehaviour
{
    public GameObject NorthEast;
    public GameObject NorthWest;
    public GameObject SouthEast;
    public GameObject SouthWest;

    public GameObject NorthEastLaunch;
    public GameObject NorthWestLaunch;
    public GameObject SouthEastLaunch;
    public GameObject SouthWestLaunch;

    public GameObject NorthGate;
    public GameObject SouthGate;
    public GameObject EastGate;
    public GameObject WestGate;

    /// <summary>
    /// Earliest time each gate may close again; set to construction time, so a first close is never
    /// delayed.
    /// </summary>
    private System.DateTime NorthOpenTime = System.DateTime.Now;
    private System.DateTime SouthOpenTime = System.DateTime.Now;
    private System.DateTime EastOpenTime = System.DateTime.Now;
    private System.DateTime WestOpenTime = System.DateTime.Now;

    /// <summary>
    /// Last state requested of each gate; used to skip repeated requests so tweens are not
    /// restarted every frame.
    /// </summary>
    private bool IsNorthOpen = false;
    private bool IsSouthOpen = false;
    private bool IsEastOpen = false;
    private bool IsWestOpen = false;

    public float OpenDuration = 0.0f;
    public LeanTweenType OpenEase = LeanTweenType.notUsed;
    public float CloseDuration = 0.0f;
    public LeanTweenType CloseEase = LeanTweenType.notUsed;

    /// <summary>
    /// Animator parameter ids are hashed once per instance and reused by SetAnimatorBools.
    /// </summary>
    private readonly int northGateBoolId = BFAnimatorUtils.StringToHash("NorthGate");
    private readonly int southGateBoolId = BFAnimatorUtils.StringToHash("SouthGate");
    private readonly int eastGateBoolId = BFAnimatorUtils.StringToHash("EastGate");
    private readonly int westGateBoolId = BFAnimatorUtils.StringToHash("WestGate");

    private Animator animator;

    /// <summary>
    /// Minimum time a gate stays open before a close request is honoured.
    /// </summary>
    private System.TimeSpan MinOpenTime = System.TimeSpan.FromSeconds(1.0);

    private const float DoorOpenDistance = 10.0f;
    private const float DoorOpenDistanceSq = DoorOpenDistance * DoorOpenDistance;
    /// <summary>
    /// Returns the launch point with the smallest squared distance to targetPos, counting only
    /// corners whose object is activeSelf, or null if none is. On a tie the earlier corner wins
    /// (NE, NW, SE, SW) because the test is strictly less-than. All four launch fields are read
    /// before the corner check, so they must be assigned.
    /// </summary>
    public GameObject GetClosestLaunchPoint(Vector3 targetPos)
    {
        float closestDist = float.MaxValue;
        GameObject closestLaunch = null;

        float curDist = (NorthEastLaunch.gameObject.transform.position - targetPos).sqrMagnitude;
        if (curDist < closestDist && NorthEast.activeSelf)
        {
            closestDist = curDist;
            closestLaunch = NorthEastLaunch;
        }

        curDist = (NorthWestLaunch.gameObject.transform.position - targetPos).sqrMagnitude;
        if (curDist < closestDist && NorthWest.activeSelf)
        {
            closestDist = curDist;
            closestLaunch = NorthWestLaunch;
        }

        curDist = (SouthEastLaunch.gameObject.transform.position - targetPos).sqrMagnitude;
        if (curDist < closestDist && SouthEast.activeSelf)
        {
            closestDist = curDist;
            closestLaunch = SouthEastLaunch;
        }

        curDist = (SouthWestLaunch.gameObject.transform.position - targetPos).sqrMagnitude;
        if (curDist < closestDist && SouthWest.activeSelf)
        {
            closestDist = curDist;
            closestLaunch = SouthWestLaunch;
        }

        return closestLaunch;
    }

    /// <summary>
    /// Null corner or gate fields are skipped. A gate shows only when both corners it joins show:
    /// with ne=true, nw=false, se=true, sw=true, NorthGate and WestGate hide while EastGate and
    /// SouthGate show.
    /// </summary>
    public void SetVisibility(bool ne, bool nw, bool se, bool sw)
    {
        if (NorthEast != null)
        {
            NorthEast.SetActive(ne);
        }

        if (NorthWest != null)
        {
            NorthWest.SetActive(nw);
        }

        if (SouthEast != null)
        {
            SouthEast.SetActive(se);
        }

        if (SouthWest != null)
        {
            SouthWest.SetActive(sw);
        }

        if (NorthGate != null)
        {
            NorthGate.SetActive(ne && nw);
        }

        if (EastGate != null)
        {
            EastGate.SetActive(ne && se);
        }

        if (SouthGate != null)
        {
            SouthGate.SetActive(se && sw);
        }

        if (WestGate != null)
        {
            WestGate.SetActive(nw && sw);
        }
    }

    public void OnEnable()
    {
        SetOpenGates();
    }

    /// <summary>
    /// The animator is looked up again on each call and cached for SetAnimatorBools. With no
    /// animator in the children nothing is set.
    /// </summary>
    public void SetOpenGates()
    {
        animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            return;
        }

        // In build mode all four gate bools are set true, in any other mode all false.
        var rtsBuildModeUx = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX;
        if (rtsBuildModeUx == null)
        {
            SetAnimatorBools(false);
        }
        else
        {
            SetAnimatorBools(true);
        }
    }

    public void SetAnimatorBools(bool on)
    {
        animator.SetBool(northGateBoolId, on);
        animator.SetBool(southGateBoolId, on);
        animator.SetBool(eastGateBoolId, on);
        animator.SetBool(westGateBoolId, on);
    }

    /// <summary>
    /// A request matching the current state does nothing. A close is refused while SouthOpenTime is
    /// still ahead, so after opening at time t the gate cannot close before t plus one second. A
    /// missing or hidden gate is ignored and its state is left unchanged.
    /// </summary>
    public void OpenSouthGate(bool open)
    {
        if (open == IsSouthOpen)
        {
            return;
        }
        if (!open && SouthOpenTime > System.DateTime.Now)
        {
            return;
        }

        if (SouthGate == null || !SouthGate.activeSelf)
        {
            return;
        }

        OpenGate(SouthGate.transform, open);
        IsSouthOpen = open;
        if (open)
        {
            SouthOpenTime = System.DateTime.Now + MinOpenTime;
        }
    }

    /// <summary>
    /// Same rules as OpenSouthGate, applied to the north gate and its own time and state.
    /// </summary>
    public void OpenNorthGate(bool open)
    {
        if (open == IsNorthOpen)
        {
            return;
        }
        if (!open && NorthOpenTime > System.DateTime.Now)
        {
            return;
        }

        if (NorthGate == null || !NorthGate.activeSelf)
        {
            return;
        }

        OpenGate(NorthGate.transform, open);
        IsNorthOpen = open;
        if (open)
        {
            NorthOpenTime = System.DateTime.Now + MinOpenTime;
        }
    }

    /// <summary>
    /// Same rules as OpenSouthGate, applied to the west gate and its own time and state.
    /// </summary>
    public void OpenWestGate(bool open)
    {
        if (open == IsWestOpen)
        {
            return;
        }
        if (!open && WestOpenTime > System.DateTime.Now)
        {
            return;
        }

        if (WestGate == null || !WestGate.activeSelf)
        {
            return;
        }

        OpenGate(WestGate.transform, open);
        IsWestOpen = open;
        if (open)
        {
            WestOpenTime = System.DateTime.Now + MinOpenTime;
        }
    }

    /// <summary>
    /// Same rules as OpenSouthGate, applied to the east gate and its own time and state.
    /// </summary>
    public void OpenEastGate(bool open)
    {
        if (open == IsEastOpen)
        {
            return;
        }
        if (!open && EastOpenTime > System.DateTime.Now)
        {
            return;
        }

        if (EastGate == null || !EastGate.activeSelf)
        {
            return;
        }

        OpenGate(EastGate.transform, open);
        IsEastOpen = open;
        if (open)
        {
            EastOpenTime = System.DateTime.Now + MinOpenTime;
        }
    }

    private void OpenGate(Transform gate, bool open)
    {
        // Needs at least two children, the two door leaves. With fewer, no tween runs but the
        // caller still records the new state. Closing rotates both leaves back to Y = 0.
        if (gate.childCount > 1)
        {
            if (open)
            {
                LeanTween.rotateY(gate.GetChild(0).gameObject, DoorOpenDistanceSq, OpenDuration).setEase(OpenEase);
                LeanTween.rotateY(gate.GetChild(1).gameObject, 260.0f, OpenDuration).setEase(OpenEase);
            }
            else
            {
                LeanTween.rotateY(gate.GetChild(0).gameObject, 0.0f, CloseDuration).setEase(CloseEase);
                LeanTween.rotateY(gate.GetChild(1).gameObject, 0.0f, CloseDuration).setEase(CloseEase);
            }
        }
    }

    private void UpdateDoors(EVVONEX.UX.RTS.RTSBattleModeUX battleUX)
    {
        bool openNorth = false;
        bool openWest = false;

        bool openSouth = false;
        bool openEast = false;

        // Each gate's reference point lies between the two launch points it joins, with y set to
        // 0. The north point takes the mean x of the NE and NW launches and the z of the NE
        // launch, and the west point takes the NW x and the mean z of NW and SW.
        Vector3 northPos = new Vector3((NorthEastLaunch.transform.position.x + NorthWestLaunch.transform.position.x) * 0.5f, 0.0f, NorthEastLaunch.transform.position.z);
        Vector3 southPos = new Vector3((SouthEastLaunch.transform.position.x + SouthWestLaunch.transform.position.x) * 0.5f, 0.0f, SouthEastLaunch.transform.position.z);
        Vector3 westPos = new Vector3(NorthWestLaunch.transform.position.x, 0.0f, (NorthWestLaunch.transform.position.z + SouthWestLaunch.transform.position.z) * 0.5f);
        Vector3 eastPos = new Vector3(NorthEastLaunch.transform.position.x, 0.0f, (NorthEastLaunch.transform.position.z + SouthEastLaunch.transform.position.z) * 0.5f);
        // Only defender units that are not buildings and have a current order count. Any one of
        // them is enough to open a gate.
        foreach (var itr in battleUX.SimIDToUnityMap)
        {
            var battleUnitUX = itr.Value as EVVONEX.UX.RTS.RTSBattleObjectUX;
            var battleUnit = battleUnitUX.Unit;
            if (battleUnit == null)
            {
                continue;
            }
            if (battleUnit.Team != EVVONEX.PELMEVEL.RTS.Team.Defender)
            {
                continue;
            }
            if (battleUnit.IsBuilding == true)
            {
                continue;
            }
            if (battleUnit.CurrentOrder == null)
            {
                continue;
            }

            Vector3 unitPos = battleUnitUX.Visual.transform.position;
            Vector3 diffSouth = unitPos - southPos;
            Vector3 diffNorth = unitPos - northPos;
            Vector3 diffEast = unitPos - eastPos;
            Vector3 diffWest = unitPos - westPos;

            // Squared distances are compared with DoorOpenDistanceSq, which is 100. A unit at
            // offset (3, 0, 8) from the south point gives 9 + 64 = 73, which is under 100, so the
            // south gate opens. The unit's y is not flattened, so height adds to the distance.
            if (diffSouth.sqrMagnitude < DoorOpenDistanceSq)
            {
                openSouth = true;
            }
            if (diffNorth.sqrMagnitude < DoorOpenDistanceSq)
            {
                openNorth = true;
            }
            if (diffEast.sqrMagnitude < DoorOpenDistanceSq)
            {
                openEast = true;
            }
            if (diffWest.sqrMagnitude < DoorOpenDistanceSq)
            {
                openWest = true;
            }
        }

        // Gates with no unit in range get a close request. A close refused by the open-time check
        // is requested again on the next frame, since this runs every frame.
        OpenNorthGate(openNorth);
        OpenEastGate(openEast);
        OpenSouthGate(openSouth);
        OpenWestGate(openWest);
    }

    /// <summary>
    /// Gates are only driven in battle mode. In other modes they keep whatever state they last had.
    /// </summary>
    void Update()
    {
        var battleUX = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBattleModeUX;
        if (battleUX != null)
        {
            UpdateDoors(battleUX);
        }
    }
}
