/*
 * Holds the ordered lines of one shop item description; Load reads the base record and then the
 * line list from the stream.
 */
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("shop_item_description")]
    public sealed class ProtoShopItemDescription : ProtoBase
    {        
        public List<ProtoShopItemDescriptionLine> DescriptionLines = new List<ProtoShopItemDescriptionLine>();
       
        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            reader.ReadList(DescriptionLines);
        }
    }
}
