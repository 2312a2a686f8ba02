using Cyrotor;

/// <summary>
/// A cost paid from a stock near the acting entity, with optional failure flags that replace the
/// default reason.
/// </summary>
public interface IActionExtraCost : ICost
{
	ExtraCostLocation Location { get; }

	StaticString[] Flags { get; }

	float Value { get; }
}
