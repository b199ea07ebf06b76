/// <summary>
/// A message box for an error (ShowErrorBox): a MessageBox in the error box's own prefab, told
/// apart from other boxes by its type (the purchase statistics name the box they ended on).
/// </summary>
public class ErrorBox : MessageBox
{
}
