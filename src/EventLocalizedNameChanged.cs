/*
 * Game event that holds the localized name provider whose name changed.
 */
using Cyrotor.Unity.Event;

public class EventLocalizedNameChanged : GameEvent
{

	public ILocalizedNameProvider LocalizedNameProvider { get; private set; }

	public EventLocalizedNameChanged(ILocalizedNameProvider provider)
	{
		LocalizedNameProvider = provider;
	}

}
