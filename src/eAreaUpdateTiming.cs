/*
 * Lists when an area update runs, and declares a singleton-flag interface.
 */
using UnityEngine;

public enum eAreaUpdateTiming
{
	onAwake,
	onStart,
	onUpdate,
	onFixedUpdate,
	never
}

internal interface ISingletonMonoBehaviour
{
    bool isSingletonObject { get; }
}
