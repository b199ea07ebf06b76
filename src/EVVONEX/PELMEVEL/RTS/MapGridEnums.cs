using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.UX.RTS;
using UnityEngine;

/// <summary>
/// Tells how the cursor changes a cell: set it, clear it, or flip it.
/// </summary>
public enum MapGridCursorMode
{
    Set,
    Clear,
    Toggle
}

public enum MapGridDisplayMode
{
    Builder,
    BattleDeploy,
    BattleAttack,
    GridDesigner,
    Debug,
}

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Zero and Certain mean no roll was made. RollMiss and RollHit give the result of an actual
    /// roll.
    /// </summary>
    public enum RandomChanceRollResult
    {
        Zero,           //Guaranteed fail, because chance value reduced to 0.
        Certain,        //Guaranteed success, because chance value reduced to will not roll
        RollMiss,       //Successful roll did not meet chance threshold
        RollHit,        //Successful roll did meet chance threshold
    }

    /// <summary>
    /// Above and Below use bit values 1 and 2, and Left and Right use 4 and 8. Each corner is the
    /// sum of its two sides, so AboveLeft is 1 + 4 = 5.
    /// </summary>
    public enum ShapeRegion
    {
        Inside,
        Above,
        Below,
        Left = 4,
        Right = 8,
        AboveLeft = 5,
        AboveRight = 9,
        BelowLeft = 6,
        BelowRight = 10,
    }

    public enum ShapeKind
    {
        Point,
        Circle,
        Rectangle,
    }

    public enum ShapeRangeResult
    {
        Unknown,
        Clipping,
        InRange,
        OutOfRange,
    }
}
