/*
 * ProtoDailyReward is one daily reward tier read from binary proto data: the laurels needed to
 * reach it and the gold, food, social, ichor and wood it grants, all as fixed-point numbers.
 */
using System;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	[ProtoDataCategoryName("daily_rewards")]
	public sealed class ProtoDailyReward : ProtoBase
    {
        // Properties
        public FixedPointNumber LaurelsRequired;
        public FixedPointNumber Gold;
        public FixedPointNumber Food;
        public FixedPointNumber Social;
        public FixedPointNumber Ichor;
		public FixedPointNumber Wood;

        public ProtoDailyReward() {}

		/// <summary>
		/// Reads LaurelsRequired, then the five resource amounts, in declaration order.
		/// </summary>
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			
			this.LaurelsRequired = reader.Read<FixedPointNumber>();
	        this.Gold = reader.Read<FixedPointNumber>();
	        this.Food = reader.Read<FixedPointNumber>();
            this.Social = reader.Read<FixedPointNumber>();
	        this.Ichor = reader.Read<FixedPointNumber>();
			this.Wood = reader.Read<FixedPointNumber>();
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoDailyRewardReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoDailyRewardReferenceAttribute() : base()
		{

		}
	}
}
