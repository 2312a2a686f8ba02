/// <summary>
/// Exposes a title and a full title laid out for a given label.
/// </summary>
public interface ITitleProvider
{
	string Title { get; }

	string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);
}
