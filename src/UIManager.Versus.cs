/// <summary>The versus screens of a battle's start, shown beside the stack.</summary>
public partial class UIManager
{
    /// <summary>The versus screen while it shows (it registers itself).</summary>
    public static VersusDialog VersusDialog;

    /// <summary>The versus shield while it shows (it registers itself).</summary>
    public static VersusShieldDialog VersusShieldDialog;
}
