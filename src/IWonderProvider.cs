/// <summary>
/// Exposes a wonder as a GUI constructible element.
/// </summary>
public interface IWonderProvider
{
	GuiConstructibleElement Wonder { get; }
}
