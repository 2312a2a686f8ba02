/*
 * Event arguments that name, by registry path, the option that changed.
 */
using Cyrotor;

public class OptionChangedEventArgs : System.EventArgs
{
	public OptionChangedEventArgs(StaticString optionRegistryPath)
	{
		this.OptionRegistryPath = optionRegistryPath;
	}

	public StaticString OptionRegistryPath { get; private set; }
}
