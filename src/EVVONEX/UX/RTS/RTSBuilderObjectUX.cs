using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// A building (or map piece) of the town: its grid position, which can be moved before the sim
    /// knows it, and the card it was placed from.
    /// </summary>
    public class RTSBuilderObjectUX : RTSBaseObjectUX
    {
        /// <summary>
        /// A card's id that also hands out its ProtoCard; converts to and from ProtoId.
        /// </summary>
        public struct CardProtoId
        {
            public readonly ProtoId Id;

            public CardProtoId(ProtoId id)
            {
                Id = id;
            }

            public ProtoCard Proto
            {
                get { return Id.Proto as ProtoCard; }
            }

            public static implicit operator ProtoId(CardProtoId cardId)
            {
                return cardId.Id;
            }

            public static implicit operator CardProtoId(ProtoId id)
            {
                return new CardProtoId(id);
            }
        }

        /// <summary>
        /// The town's sim object for this building, or null while it is only being placed.
        /// </summary>
        public new RTSBuilderObject SimObject
        {
            get { return base.SimObject as RTSBuilderObject; }
        }

        /// <summary>
        /// The town mode this building lives in.
        /// </summary>
        public RTSBuildModeUX ParentBuilderUX
        {
            get { return BaseModeUX as RTSBuildModeUX; }
        }

        /// <summary>
        /// The card placed on the building: the sim object's once it has one, else the one given
        /// while placing.
        /// </summary>
        public CardProtoId CardId
        {
            get
            {
                RTSBuilderObject building = SimObject;
                if (building != null && building.AssociatedCard.IsNotNull)
                {
                    return building.AssociatedCard;
                }
                return mCardId;
            }
            set { mCardId = value; }
        }

        /// <summary>
        /// Loads the building's (or town unit's) visual and sets it up; callback runs once it is there.
        /// </summary>
        public override void Setup(ProtoId protoId, RTSBaseModeUX baseMode, Action callback)
        {
            base.Setup(protoId, baseMode, callback);

            if (mProtoUX == null)
            {
                BFDebug.Assert(protoId + " has no UX data");
                return;
            }

            var cache = IsBuilding ? UxManager.BuildingAssetCache : UxManager.UnitAssetCache;
            cache.LoadAsset<GameObject>(mProtoUX.VisualName, this, (asset) =>
            {
                if (asset == null)
                {
                    BFDebug.Assert(mProtoUX.VisualName + " failed to load");
                    return;
                }

                GameObject newObj = Instantiate(asset);
                InitializeVisual(newObj);
                InitializeAnimator(newObj);
                SetDefaultParent();
                InitializeHotSpots(newObj);
                SetGridPositionInternal(mGridPosition);

                if (callback != null)
                {
                    callback();
                }
            });
        }

        public override void SetSimObject(RTSSimObject simObject)
        {
            base.SetSimObject(simObject);

            if (simObject != null)
            {
                mGridPosition = simObject.Position.ToVec2i16();
            }
        }

        /// <summary>
        /// The grid cell the building stands on (or is being placed on).
        /// </summary>
        public void GetGridPosition(out Vec2i16 location)
        {
            location = mGridPosition;
        }

        /// <summary>
        /// Moves the building (and its visual) to a grid cell on the client only, as while placing.
        /// </summary>
        public void SetGridPositionInternal(Vec2i16 location)
        {
            mGridPosition = location;
            PlaceVisualAt(location.ToVector2());

            // The building being placed (selected, not yet in the sim) shows on the grid where it
            // now stands.
            RTSBuildModeUX buildMode = ParentBuilderUX;
            if (SimObject == null && buildMode != null && buildMode.mSelectedObject == this
                && buildMode.TerrainVisual != null && buildMode.TerrainVisual.Grid != null)
            {
                buildMode.TerrainVisual.Grid.HighlightBuilding(this);
            }
        }

        /// <summary>
        /// Whether a resource building holds at least one whole unit to collect (the collect pick
        /// shows above it).
        /// </summary>
        public bool CheckAboveGuitarPickThreshhold()
        {
            RTSBuilderObject building = SimObject;
            return building != null && building.IsResourceCollector && building.CurrentProduction >= FixedPointNumber.One;
        }

        private Vec2i16 mGridPosition;
        private CardProtoId mCardId = ProtoId.Null;
    }
}
