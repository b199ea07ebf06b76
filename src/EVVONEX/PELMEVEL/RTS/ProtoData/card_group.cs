using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	/// <summary>
	/// Holds an ordered list of card ids.
	/// </summary>
	[ProtoDataCategoryName("card_group")]
	public sealed class ProtoCardGroup : ProtoBase
	{
		// Properties
		// Have this List interface instead of an Array so we can reuse the instance when loading.
		public List<ProtoId> CardList = new List<ProtoId>();
		
		public ProtoCardGroup() {}

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // The list instance is filled in place so the same object survives a reload.
            reader.ReadList(this.CardList);
        }
    }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoCardGroupReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoCardGroupReferenceAttribute() : base()
		{

		}
	}
}
