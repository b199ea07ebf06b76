using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public partial class UIManager
{
    /// <summary>
    /// Opens the shop on the given tab, the way a data-driven button opens it: the shop dialog
    /// by its class name, with the category's name as its data.
    /// </summary>
    public void GoToShop(ProtoShopCategory category)
    {
        PushDialog(Type.GetType("ShopDialog"), category != null ? category.Name : null, null);
    }
}
