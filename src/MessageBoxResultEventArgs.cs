/// <summary>
/// Carries a message box's result to handlers of the nested delegate type.
/// </summary>
public class MessageBoxResultEventArgs : System.EventArgs
{
	public MessageBoxResultEventArgs(MessageBoxResult result)
	{
		this.Result = result;
	}

	public delegate void EventHandler(object sender, MessageBoxResultEventArgs e);

	public MessageBoxResult Result { get; private set; }
}
