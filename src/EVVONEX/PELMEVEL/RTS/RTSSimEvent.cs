/*
 * One part of the partial RTSSimEvent base: an integer Type that starts at -1 and a protected
 * constructor.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract partial class RTSSimEvent
    {
        public int Type = -1;

        protected RTSSimEvent()
        {

        }
    }
}
