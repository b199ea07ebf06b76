/// <summary>
/// Reports the base class type under which a component is registered.
/// </summary>
public interface IRegisteredComponent
{
    System.Type GetRegisteredComponentBaseClassType();
}
