/// <summary>
/// Records what the AI thinks of diplomatic terms, resources and star systems, as sent by the AI.
/// </summary>
public interface IAITermFeedbackRepositoryControl
{
	void Process(OrderUpdateAIDiplomacyTermFeedback order);
}
