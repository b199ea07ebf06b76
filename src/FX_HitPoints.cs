/*
 * Holds one list of Vector4 hit points for each of four sides and returns the list that matches a
 * HotSpotLocation; the other fields are only stored here.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.UX.RTS;

public class FX_HitPoints : MonoBehaviour
{
    public List<Vector4> hitPointsNorth;
    public List<Vector4> hitPointsSouth;
    public List<Vector4> hitPointsEast;
    public List<Vector4> hitPointsWest;
    
    public float heightBuilding;
    
	public HotSpotLocation listTarget;
	public int listIndex;
    public int pointNum;
	
	public bool isDynamic; 

    public List<Vector4> GetPoints(HotSpotLocation location)
    {
        switch (location)
        {
            case HotSpotLocation.North:
                return hitPointsNorth;
            case HotSpotLocation.South:
                return hitPointsSouth;
            case HotSpotLocation.East:
                return hitPointsEast;
            case HotSpotLocation.West:
                return hitPointsWest;
            // Any other location yields null, so callers must check the result before iterating.
            default:
                return null;
        }
    }
}
