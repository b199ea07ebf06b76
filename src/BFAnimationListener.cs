/*
 * Receives animation-event calls from a unit's clips and routes them to the unit's UX object,
 * found through the parent RTSBaseObjectVisual. The handlers time rotation blocking from clip
 * events, play sounds, link and unlink a synchronised partner for pickup and throw animations,
 * attach and remove named prop children, and ask the UX object to spawn projectiles, ground
 * effects or attached effects. Comma-separated strings carry several values in one event
 * parameter. Most handlers look the visual up again on each call and stop when it or its UX object
 * is absent.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;

public class BFAnimationListener : MonoBehaviour
{

    /// <summary>
    /// Scans each layer's current clips, then the clips it is transitioning to, and returns the
    /// clip time of the first StopBlockingRotation event found. The search goes layer 0 first,
    /// current before next, and in array order within each.
    /// </summary>
    float GetTimeToStopBlockingRotationEvent( RTSBaseObjectUX bo )
    {
        float firstKnownClipTime = float.MaxValue;
        float shortestClipTime = float.MinValue;

        Animator curAnimator = bo.Animator_OnlyUseIfYouKnowWhatYoureDoing;

        for (int layerIdx = 0; layerIdx < curAnimator.layerCount; ++layerIdx)
        {
            // Next-clip info is empty when the layer is not transitioning, so the second array
            // adds clips only during a blend.
            List<AnimatorClipInfo[]> listOfClipInfos = new List<AnimatorClipInfo[]>() { curAnimator.GetCurrentAnimatorClipInfo( layerIdx ), curAnimator.GetNextAnimatorClipInfo( layerIdx ) };
            foreach (AnimatorClipInfo[] clipInfoArray in listOfClipInfos)
            {
                foreach (AnimatorClipInfo clip in clipInfoArray)
                {
                    foreach (AnimationEvent evt in clip.clip.events)
                    {
                        if (evt.functionName == "StopBlockingRotation")
                            return evt.time;
                    }

                    if ( clip.clip.length < shortestClipTime )
                    {
                        shortestClipTime = clip.clip.length;
                    }
                }
            }
        }

        if ( firstKnownClipTime == float.MaxValue ) firstKnownClipTime = shortestClipTime;

        return firstKnownClipTime;
    }

    public void StartAnimatedTurn()
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            var ourUX = ourVis.UXObject;
            if ( ourUX != null && ourUX.AnimatorIsActiveAndEnabled )
            {
                // Block time and turn-begin time both take the event time here, whereas
                // StartBlockingRotation sets the turn-begin time to 0.
                float turnTime = this.GetTimeToStopBlockingRotationEvent( ourUX );
                ourUX.RotationBlockTime = turnTime;
                ourUX.RotationTurnBeginTime = turnTime;

                // Records the visual's current yaw as the heading the turn starts from.
                ourUX.RotationTurnBeginHeading = ourUX.Visual.transform.rotation.eulerAngles.y;
            }
        }
    }

    public void StartBlockingRotation()
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            var ourUX = ourVis.UXObject;
            if ( ourUX != null && ourUX.AnimatorIsActiveAndEnabled)
            {
                float turnTime = this.GetTimeToStopBlockingRotationEvent( ourUX );
                ourUX.RotationBlockTime = turnTime;
                ourUX.RotationTurnBeginTime = 0;
            }
        }
    }

    public void StopBlockingRotation()
    {

    }

    public void PlaySoundBattle( string snd )
    {
        // Battle sounds play only while the active UX is the battle mode and world sound is not
        // disabled.
        if ( EVVONEX.Anvil.Anvil.ActiveUX is RTSBattleModeUX && !EVVONEX.Anvil.Anvil.DisableWorldSound )
        {
            BFAudioManager.PlayCompositeSound( snd, transform );
        }
    }

    public void PlaySound( string snd )
    {
        BFAudioManager.PlayCompositeSound( snd, transform );
    }

    public void PlayUnitSound( string snd )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        // The bool test uses Unity's object conversion, which is false for a destroyed component
        // as well as for null.
        if ( ourVis && ourVis.UXObject != null )
        {
            // The chain runs from the unit proto, through the UX proto reached via UxId, to the
            // sound set and then the list for this event name; a missing link stops it silently.
            ProtoUnit protoUnit = ourVis.UXObject.Proto as ProtoUnit;
            if ( protoUnit != null )
            {
                ProtoUnitUx protoUnitUx = protoUnit.UxId.Proto as ProtoUnitUx;
                if ( protoUnitUx != null )
                {
                    ProtoSoundSet soundSet = protoUnitUx.Sounds;
                    if ( soundSet != null )
                    {
                        List<string> sounds = soundSet.Sounds[snd];
                        if ( sounds != null )
                        {
                            BFAudioManager.PlayCompositeSound( sounds, transform, false );
                        }
                    }
                }
            }
        }
    }

    public void SetPartnerTrigger( string trigger )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis )
        {
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null && battleUX.AnimSyncPartner != null )
            {
                // The trigger name is hashed so the partner's animator receives it by id.
                int triggerHash = BFAnimatorUtils.StringToHash( trigger );
                battleUX.AnimSyncPartner.SetAnimTrigger( triggerHash );
            }
        }
    }

    public void ReleasePartner()
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis )
        {
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null && battleUX.AnimSyncPartner != null )
            {
                // Both sides of the link are cleared: first the partner's back-reference and sync
                // object, then our reference to the partner.
                battleUX.AnimSyncPartner.AnimSyncPartner = null;
                battleUX.AnimSyncPartner.AnimSyncGO = null;
                battleUX.AnimSyncPartner = null;
            }
        }
    }

    public void PickupUnit( string s )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null )
            {
                // The argument is "childName[,parameter]"; for example "Hand_R,Grabbed" syncs the
                // partner to child Hand_R and fires Grabbed. An unknown child falls back to the
                // visual's root object, and a missing second part defaults to Flail.
                string[] parts = s.Split( ',' );
                string childName = parts[0];
                GameObject syncGO = ourVis.gameObject;
                GameObject namedChild = Utility.GetNamedChild( ourVis.gameObject, childName );
                if ( namedChild != null )
                {
                    syncGO = namedChild;
                }

                var partner = battleUX.AnimSyncPartner;
                if ( partner != null && partner.Visual != null )
                {
                    partner.AnimSyncGO = syncGO;
                    partner.NotControlledBySim = true;

                    string paramName = parts.Length > 1 ? parts[1] : "Flail";
                    int paramHash = BFAnimatorUtils.StringToHash( paramName );
                    if ( partner.AnimatorIsActiveAndEnabled )
                    {
                        // A trigger is preferred, and a bool of the same name is set true only
                        // when no such trigger exists; neither is set while the partner's animator
                        // is inactive.
                        if ( partner.HasAnimParameter( paramHash, AnimatorControllerParameterType.Trigger ) )
                        {
                            partner.SetAnimTrigger( paramHash );
                        }
                        else if ( partner.HasAnimParameter( paramHash, AnimatorControllerParameterType.Bool ) )
                        {
                            partner.SetAnimBool( paramHash, true );
                        }
                    }
                }
            }
        }
    }

    public void ThrowUnit()
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis )
        {
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null && battleUX.AnimSyncPartner != null )
            {
                var partner = battleUX.AnimSyncPartner;
                partner.AnimSyncPartner = null;
                partner.AnimSyncGO = null;
                // Knockback lasts the time left until the partner's pending throw end, measured
                // against the simulation clock; an end of 12.5 at game time 11.0 gives 1.5.
                partner.StartKnockback( partner.PendingThrowEndTime - battleUX.BaseModeUX.mSimulation.CurrentGameTime, true );
                battleUX.AnimSyncPartner = null;
            }
        }
    }

    public void AttachProp( string paramStr )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis )
        {
            // The argument is "assetName,childName[,attachPoint]"; with fewer than two parts
            // nothing happens.
            string[] parts = paramStr.Split( ',' );
            if ( parts.Length < 2 )
            {
                return;
            }

            string assetName = parts[0];
            string gobName = parts[1];
            GameObject attachGob = ourVis.gameObject;
            if ( parts.Length > 2 )
            {
                GameObject attachChild = Utility.GetNamedChild( ourVis.gameObject, parts[2] );
                if ( attachChild != null )
                {
                    attachGob = attachChild;
                }
            }

            // A prop with the same name is searched across the whole visual, not only under the
            // attach point, and destroyed so repeated events do not stack copies.
            GameObject existingProp = Utility.GetNamedChild( ourVis.gameObject, gobName );
            if ( existingProp != null )
            {
                Destroy( existingProp.gameObject );
            }

            // The asset loads through the shared cache and the callback may run later; a null
            // asset leaves nothing attached.
            UxManager.DefaultAssetCache.LoadAsset<GameObject>( assetName, ourVis, ( GameObject asset ) =>
            {
                if ( asset == null )
                {
                    return;
                }
                GameObject prop = Instantiate( asset );
                // Passing false keeps the prefab's local offsets relative to the attach point
                // instead of preserving its world placement.
                prop.transform.SetParent( attachGob.transform, false );
                prop.name = gobName;
            } );
        }
    }

    public void DestroyProp( string paramStr )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis )
        {
            string[] parts = paramStr.Split( ',' );
            // Only the first comma-separated part is read as the child name; any further parts are
            // ignored.
            string gobName = parts[0];
            GameObject prop = Utility.GetNamedChild( ourVis.gameObject, gobName );
            if ( prop )
            {
                Destroy( prop );
            }
        }
    }

    public void SpawnProjectile( int projectileNumber )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            // Battle objects are tried first, then builder troops; any other UX type ignores the
            // event.
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null )
            {
                battleUX.SpawnProjectile( projectileNumber );
            }
            else
            {
                RTSBuilderTroopUX builderUX = ourVis.UXObject as RTSBuilderTroopUX;
                if ( builderUX != null )
                {
                    builderUX.SpawnProjectile( projectileNumber );
                }
            }
        }
    }

    public void SpawnGroundFX( int projectileNumber )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            // The dispatch order is the same as in SpawnProjectile: battle object first, then
            // builder troop.
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null )
            {
                battleUX.SpawnGroundFX( projectileNumber );
            }
            else
            {
                RTSBuilderTroopUX builderUX = ourVis.UXObject as RTSBuilderTroopUX;
                if ( builderUX != null )
                {
                    builderUX.SpawnGroundFX( projectileNumber );
                }
            }
        }
    }

    public void PlayEffect( string paramStr )
    {
        RTSBaseObjectVisual ourVis = GetComponentInParent<RTSBaseObjectVisual>();
        if ( ourVis != null && ourVis.UXObject != null )
        {
            RTSBattleObjectUX battleUX = ourVis.UXObject as RTSBattleObjectUX;
            if ( battleUX != null )
            {
                // The argument is "effectName,attach1,attach2,...": the effect plays once per
                // attach point, so a string with no attach points plays nothing.
                string[] parts = paramStr.Split( ',' );
                string effectName = parts[0];
                for ( int i = 1; i < parts.Length; ++i )
                {
                    string attachPoint = parts[i];
                    battleUX.ParentBattleUX.PlayEffectOnAttachPoint( effectName, string.Empty, battleUX.Visual.gameObject, attachPoint, Vector3.zero, default( Quaternion ), -1f );
                }
            }
        }
    }
}
