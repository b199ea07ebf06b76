/*
 * A placeable simulation object, a building or a unit, whose data comes from a runtime card
 * reference. SetRuntimeCardData resolves the card to a placeable proto plus linked building and
 * unit protos, each looked up from the other. OnProtoChanged then derives the runtime flags, sizes
 * the cached map cell array and builds obstruction shapes. Changing the position only marks the
 * shapes dirty; they move lazily when Obstruction, ActionObstruction or CenterPoint is read. Save
 * and Load use a versioned binary layout, and Load rebuilds derived state through ModifyProto.
 */
#define DEBUG

using System;
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract class RTSSimObject : IRegisteredSerializable
    {
        public const int cInvalidSimObjectID = -1;

        int mInstanceID = cInvalidSimObjectID;

        /// <summary>
        /// Each member's integer value is the index passed to mRuntimeFlags, so reordering or
        /// inserting members changes which slot each flag uses.
        /// </summary>
        private enum RuntimeFlags
        {
            IsStaticObstruction,
            IsDynamicObstruction,
            IsDecoration,
            IsWall,
            IsExpansionBlocker,
            IsClearable,
            IsHiddenInBattle,
            IsDisabledWallFoundation, //So we know we should restore it,
            IsInteriorWall,
            IsGatehouse,
        }
        BitVector32 mRuntimeFlags = new BitVector32();

        public int InstanceID
        {
            get { return mInstanceID; }
            set { mInstanceID = value; }
        }

        /// <summary>
        /// Flags with private setters are written in this class only by OnProtoChanged;
        /// IsInteriorWall, IsGatehouse and IsDisabledWallFoundation have public setters, so outside
        /// code can change them.
        /// </summary>
        public bool IsStaticObstruction { get { return mRuntimeFlags[((int)RuntimeFlags.IsStaticObstruction)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsStaticObstruction)] = value; } }
        public bool IsDynamicObstruction { get { return mRuntimeFlags[((int)RuntimeFlags.IsDynamicObstruction)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsDynamicObstruction)] = value; } }
        public bool IsDecoration { get { return mRuntimeFlags[((int)RuntimeFlags.IsDecoration)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsDecoration)] = value; } }

        public bool IsWall { get { return mRuntimeFlags[((int)RuntimeFlags.IsWall)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsWall)] = value; } }
        public bool IsInteriorWall { get { return mRuntimeFlags[((int)RuntimeFlags.IsInteriorWall)]; } set { mRuntimeFlags[((int)RuntimeFlags.IsInteriorWall)] = value; } }

        public bool IsGatehouse { get { return mRuntimeFlags[((int)RuntimeFlags.IsGatehouse)]; } set { mRuntimeFlags[((int)RuntimeFlags.IsGatehouse)] = value; } }

        public bool IsDisabledWallFoundation { get { return mRuntimeFlags[((int)RuntimeFlags.IsDisabledWallFoundation)]; } set { mRuntimeFlags[((int)RuntimeFlags.IsDisabledWallFoundation)] = value; } }

        public bool IsExpansionBlocker { get { return mRuntimeFlags[((int)RuntimeFlags.IsExpansionBlocker)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsExpansionBlocker)] = value; } }

        public bool IsClearable { get { return mRuntimeFlags[((int)RuntimeFlags.IsClearable)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsClearable)] = value; } }

        public bool IsHiddenInBattle { get { return mRuntimeFlags[((int)RuntimeFlags.IsHiddenInBattle)]; } private set { mRuntimeFlags[((int)RuntimeFlags.IsHiddenInBattle)] = value; } }

        ProtoPlaceable mProto;
        /// <summary>
        /// Null when the card's associated proto is not a ProtoPlaceable; ToString prints a
        /// placeholder in that case.
        /// </summary>
        public ProtoPlaceable Proto
        {
            get { return mProto; }
        }

        RuntimeCardReference mRuntimeCardReference;
        public RuntimeCardReference RuntimeCardReference { get { return mRuntimeCardReference; } }

        /// <summary>
        /// The card is the associated card of the building or unit proto if it has one, otherwise
        /// the current card. The current star count is kept either way, and everything is reapplied
        /// through SetRuntimeCardData.
        /// </summary>
        public void ModifyProto(ProtoBase proto)
        {
            ProtoBuilding building = proto as ProtoBuilding;
            ProtoCard cardProto = null;

            if (building != null)
            {
                cardProto = building.AssociatedProtoCard;
            }
            else
            {
                ProtoUnit unit = proto as ProtoUnit;

                if (unit != null)
                {
                    cardProto = unit.AssociatedProtoCard;
                }
            }

            if(cardProto == null)
            {
                cardProto = mRuntimeCardReference.CardProto;
            }

            SetRuntimeCardData(cardProto, proto, mRuntimeCardReference.Stars);
        }

        public void SetRuntimeCardData(RuntimeCardReference cardRef)
        {
            SetRuntimeCardData(cardRef.CardProto, cardRef.AssociatedProto, cardRef.Stars);
        }

        /// <summary>
        /// For a producing building, a change of card or star count captures CurrentProduction
        /// before the swap and afterwards starts a task for the new capacity minus it. For example,
        /// a capacity of 100 with 30 already produced gives a task of 70.
        /// </summary>
        public void SetRuntimeCardData(ProtoBase cardProto, ProtoBase assocProto, int stars)
        {
            bool hasNewProduction = false;
            FixedPointNumber remainingProduciton = 0;
            // This tests ProtoBuilding before it is replaced, so the old proto must be a producer;
            // the check further down also requires the new one to be a producer.
            if (ProtoBuilding != null && ProtoBuilding.IsProducer)
            {
                if (cardProto != mRuntimeCardReference.CardProto || stars != this.RuntimeCardReference.Stars)
                {
                    hasNewProduction = true;
                    RTSBuilderObject builder = this as RTSBuilderObject;
                    remainingProduciton = builder.CurrentProduction;
                }
            }

            // A null cardProto falls back to assocProto; the placeable, building and unit protos
            // are all read from the new reference's AssociatedProto.
            mRuntimeCardReference = new RuntimeCardReference(cardProto ?? assocProto, stars);

            mProto = mRuntimeCardReference.AssociatedProto as ProtoPlaceable;

            ProtoBuilding = mRuntimeCardReference.AssociatedProto as ProtoBuilding;
            ProtoUnit = mRuntimeCardReference.AssociatedProto as ProtoUnit;

            // Building and unit protos link both ways, so whichever the card resolves to, the
            // other is filled in from its id.
            if (ProtoBuilding != null)
            {
                ProtoUnit = (ProtoUnit)ProtoBuilding.UnitProtoId.Proto;
            }
            else if (ProtoUnit != null)
            {
                ProtoBuilding = (ProtoBuilding)ProtoUnit.BuildingProtoId.Proto;
            }

            // Runs after both protos are set, because flags, cells and shapes are derived from
            // them.
            OnProtoChanged();

            if (hasNewProduction && ProtoBuilding != null && ProtoBuilding.IsProducer)
            {
                RTSBuilderObject builder = this as RTSBuilderObject;
                builder.CreateNewProductionTask(builder.ProductionCapacity - remainingProduciton);
            }
        }

        public ProtoBuilding ProtoBuilding { get; private set; }
        public ProtoUnit ProtoUnit { get; private set; }
        public ProtoUnitBehavior UnitBehavior { get; protected set; }

        public virtual FixedPointNumber MoveSpeed
        {
            get
            {
                // Objects without a unit proto report a speed of 0.
                return ProtoUnit != null ? ProtoUnit.MoveSpeed : 0;
            }
        }

        public Team Team { get; set; }

        #region Position

        BuildingRotation mRotation;
        public BuildingRotation Rotation { get { return mRotation; } }

        /*Cached grid tiles occupied by this sim entity*/
        int[] mMapCellIndices;
        /// <summary>
        /// Null when the proto has no footprint; otherwise holds one slot per footprint cell, each
        /// -1 until UpdateMapCellPosition fills it.
        /// </summary>
        public int[] MapCellIndices { get { return mMapCellIndices; } }

        FVector2 mPosition;
        public FVector2 Position
        {
            get { return mPosition; }
            // Only marks the shapes dirty; they are moved on the next read of Obstruction,
            // ActionObstruction or CenterPoint.
            set { mPosition = value; mObstructionDirty = true; }
        }

        Shape mObstruction;
        public Shape Obstruction
        {
            get
            {
                UpdateObstructions();
                return mObstruction;
            }
            protected set
            {
                mObstruction = value;
                mObstructionDirty = true;
            }
        }

        Shape mActionObstruction;
        public Shape ActionObstruction
        {
            get
            {
                UpdateObstructions();
                return mActionObstruction;
            }
            protected set
            {
                mActionObstruction = value;
                mObstructionDirty = true;
            }
        }

        bool mObstructionDirty = false;

        private void UpdateObstructions()
        {
            if (!mObstructionDirty)
            { return; }

            mObstruction.UpdatePosition(Position);

            // A distinct action shape is moved separately; when InitailizeObstruction gave both
            // properties one shape, the single update above covers it.
            if (mActionObstruction != mObstruction && mActionObstruction != null)
            { mActionObstruction.UpdatePosition(Position); }

            mObstructionDirty = false;
        }

        /// <summary>
        /// Goes through Obstruction, so any pending position change is applied first.
        /// </summary>
        public FVector2 CenterPoint { get { return Obstruction.Center; } }
        #endregion //Position

        #region Orientation
        FVector2 mFacing = FVector2.Up;
        /// <summary>
        /// A zero vector is ignored and the previous direction kept, so Facing stays normalized;
        /// setting (3,4) stores (0.6,0.8).
        /// </summary>
        public FVector2 Facing { get { return mFacing; } set { mFacing = value != FVector2.Zero ? value.Normalize() : mFacing; } }
        #endregion


        public SimObjectExpansionData ExpansionData { get; private set; }
        public SimObjectDynamicObstructionData DynamicObstructionData { get; private set; }

        /// <summary>
        /// Does nothing for objects without cells; otherwise the grid fills the existing array in
        /// place from the converted position and the proto footprint.
        /// </summary>
        internal void UpdateMapCellPosition(MapGrid grid)
        {
            if (mMapCellIndices == null)
            { return; }

            grid.PopulateCellIndices(Position.ToVec2i16(), Proto.Footprint, mMapCellIndices);
        }

        /// <summary>
        /// Only buildings take a rotation; for anything else it asserts and leaves the rotation
        /// unchanged.
        /// </summary>
        public void SetRotation(BuildingRotation rotation)
        {
            if (this.ProtoBuilding == null)
            {
                BFDebug.Assert("Trying to set the rotation of {0}, which isn't a building", this);
                return;
            }

            mRotation = rotation;
        }

        /// <summary>
        /// One bit per corner, so GatehouseCorners can combine several corners; NE together with SW
        /// gives 1 + 8 = 9.
        /// </summary>
        public const byte cGatehouseNE = 1 << 0;
        public const byte cGatehouseSE = 1 << 1;
        public const byte cGatehouseNW = 1 << 2;
        public const byte cGatehouseSW = 1 << 3;
        public byte GatehouseCorners;

        public override string ToString()
        {
            var protoName = this.Proto != null ? this.Proto.Name : "<null-proto>";
            return string.Format("ID {0} '{1}'", this.InstanceID, protoName);
        }

        protected RTSSimObject()
        {
            this.Team = Team.None;
        }

        protected virtual void OnProtoChanged()
        {
            if (ProtoUnit != null)
            {
                UnitBehavior = (ProtoUnitBehavior)ProtoUnit.BehaviorId.Proto;
                IsHiddenInBattle = ProtoUnit.Tags[ProtoUnitTag.HiddenInBattle];
            }

            if (ProtoBuilding != null)
            {
                IsInteriorWall = ProtoBuilding.IsInteriorWall;
                // Interior walls also count as walls.
                IsWall = ProtoBuilding.IsWall || IsInteriorWall;
                IsDecoration = ProtoBuilding.IsDecoration;
                IsGatehouse = ProtoBuilding.IsGatehouse;
                IsExpansionBlocker = ProtoBuilding.IsExpansionBlocker;
                IsStaticObstruction = ProtoBuilding.IsStaticObstruction;
                IsClearable = ProtoBuilding.Family.Contains("harvest") || ProtoBuilding.Family.Contains("expansion");
            }

            // Applied after the building values, so when both protos exist the unit's Decoration
            // tag decides IsDecoration.
            if (ProtoUnit != null)
            {
               IsDecoration = ProtoUnit.Tags[RTS.ProtoData.ProtoUnitTag.Decoration];
            }

            // The array and shapes are rebuilt only when the cell count changes: going from a 2x3
            // to a 3x2 footprint keeps the same 6 slots and the old shapes.
            if (mProto == null || mProto.Footprint.IsZero)
            {
                mMapCellIndices = null;
            }
            else
            {
                int cells = mProto.Footprint.x * mProto.Footprint.y;

                if (mMapCellIndices == null || mMapCellIndices.Length != cells)
                {
                    mMapCellIndices = new int[cells];

                    for (int i = 0; i < mMapCellIndices.Length; ++i)
                    {
                        mMapCellIndices[i] = -1;
                    }

                    InitailizeObstruction();
                }
            }

            if (IsExpansionBlocker)
            {
                ExpansionData = new SimObjectExpansionData(this);
            }
            else
            {
                ExpansionData = null;
            }

            // Any building not marked as a static obstruction becomes a dynamic one; nothing in
            // this class clears the flag afterwards.
            if (IsStaticObstruction == false && ProtoBuilding != null)
            {
                IsDynamicObstruction = true;
            }
        }

        /// <summary>
        /// Creates dynamic obstruction data only when the grid does not make all buildings
        /// invincible; OnSpawn forwards to that data if it exists, so this must run before OnSpawn.
        /// </summary>
        public virtual void OnPreSpawn(RTSSimulation sim)
        {
            if (IsDynamicObstruction && sim.Grid.AllBuildingsAreInvincible == false)
            {
                DynamicObstructionData = sim.Grid.NewDynamicObstructionData(this);
            }
        }

        public virtual void OnSpawn(RTSSimulation sim)
        {
            if (DynamicObstructionData != null)
            {
                DynamicObstructionData.OnSpawn(sim); 
            }
        }

        /// <summary>
        /// The building footprint takes precedence over the unit's. When the action and main
        /// footprints are equal, both properties refer to one shape object.
        /// </summary>
        protected virtual void InitailizeObstruction()
        {
            FVector2 footprint, actionFootprint;
            if (ProtoBuilding != null)
            {
                footprint = ProtoBuilding.Footprint.ToFVector2();
                actionFootprint = ProtoBuilding.Footprint.ToFVector2();
            }
            else if (ProtoUnit != null)
            {
                footprint = ProtoUnit.Footprint.ToFVector2();
                actionFootprint = ProtoUnit.Footprint.ToFVector2();
            }
            else
            {
                BFDebug.Assert("Unreachable: " + this);
                return; 
            }

            Obstruction = Shape.FromGridPositionAndFootprint(ShapeKind.Rectangle, this.Position, footprint);

            if (actionFootprint != footprint)
            {
                FVector2 unitSizeDelta = actionFootprint - footprint;
                // The extra size delta lets the action shape be sized from the larger footprint
                // while sharing the same grid position.
                ActionObstruction = Shape.FromGridPositionAndFootprint(ShapeKind.Rectangle, this.Position, actionFootprint, unitSizeDelta);
            }
            else
            {
                ActionObstruction = mObstruction;
            }
        }

        const ushort cVersion = 8;
        public virtual void Save(SerializationTypeRegistry registry, System.IO.BinaryWriter writer)
        {
            // Version 8 layout: proto id, instance id, position, facing, rotation, a has-team flag
            // with the team only when set, the card reference, then the gatehouse corners byte.
            // Load reads in the same order.
            writer.Write(cVersion);

            writer.Write(mProto.Id);
            writer.Write7BitEncodedInt32(InstanceID);
            writer.Write(mPosition);
            writer.Write(mFacing);
            writer.Write7BitEncodedInt32((int)mRotation);

            // Team.None is stored as a single false byte, so Load keeps the constructor's
            // Team.None.
            writer.Write(this.Team != Team.None);

            if (this.Team != Team.None)
            {
                writer.Write7BitEncodedUInt32((uint)this.Team);
            }

            writer.Write(mRuntimeCardReference);
            writer.Write(this.GatehouseCorners);
        }

        public virtual void Load(SerializationTypeRegistry registry, System.IO.BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                // Sets mProto directly, without OnProtoChanged; only from version 5 does
                // ModifyProto rebuild the linked protos, flags and shapes.
                this.mProto = (ProtoPlaceable)reader.Read<ProtoId>().Proto;
                InstanceID = reader.Read7BitEncodedInt32();
                mPosition = reader.Read<FVector2>();

                // obsolete offset, read and discarded
                if (version <= 2)
                {
                    reader.Read<FVector2>();
                }

                mFacing = reader.Read<FVector2>();
            }

            if (version >= 2)
            {
                mRotation = (BuildingRotation)reader.Read7BitEncodedInt32();
            }

            if (version >= 4)
            {
                if (reader.ReadBoolean())
                {
                    // The team is read as an unsigned value and narrowed through sbyte before the
                    // enum cast, so a stored 255 becomes -1.
                    this.Team = (Team)(SByte)reader.Read7BitEncodedUInt32();
                }
            }

            if (version >= 5)
            {
                this.mRuntimeCardReference = reader.Read<RuntimeCardReference>();
                // Must come after the card reference is read, because ModifyProto falls back to
                // that card and its star count.
                ModifyProto(this.mProto);
            }

            if (version >= 8)
            {
                this.GatehouseCorners = reader.ReadByte();
            }
            else
            {
                // Below version 8, every version-6 stream has the byte, but a version-7 stream has
                // it only when the card id name contains "gatehouse" or IsGatehouse was set by
                // ModifyProto above. Older streams get 0.
                if((version == 6) || (version >= 7) && (this.mRuntimeCardReference.CardProto.Id.Name.Contains("gatehouse") || this.IsGatehouse))
                {
                    this.GatehouseCorners = reader.ReadByte();
                }
                else
                {
                    this.GatehouseCorners = 0;
                }
            }
        }

        public virtual void PostDeserialize(RTSSimulation sim)
        {
        }
    }
}
