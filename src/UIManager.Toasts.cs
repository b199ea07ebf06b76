/// <summary>The toaster queue and the fly-off pool, shared by every screen.</summary>
public partial class UIManager
{
    public static ToasterManager ToasterInstance;
    public static FlyOffManager FlyOffInstance;

    partial void CreateHeldInstances()
    {
        ToasterInstance = new ToasterManager();
        FlyOffInstance = gameObject.AddComponent<FlyOffManager>();
    }
}
