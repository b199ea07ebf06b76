/*
 * Declares a MessageBox subclass with no members of its own, so all its behaviour comes from
 * MessageBox.
 */
using TMPro;

public class ServerMessageBox : MessageBox
{
    
}
