/// <summary>
/// Tells that a contextual diplomatic exchange of the empire was cancelled.
/// </summary>
public class NotificationContextualDiplomaticExchangeCancelled : NotificationOnContextualDiplomaticExchange
{
	public NotificationContextualDiplomaticExchangeCancelled()
	{
	}
}
