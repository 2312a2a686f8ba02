/// <summary>
/// Tells that a contextual diplomatic exchange of the empire was started.
/// </summary>
public class NotificationContextualDiplomaticExchangeStarted : NotificationOnContextualDiplomaticExchange
{
	public NotificationContextualDiplomaticExchangeStarted()
	{
	}
}
