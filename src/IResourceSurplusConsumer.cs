/// <summary>
/// Exposes one flag telling whether the implementer consumes resource surplus.
/// </summary>
public interface IResourceSurplusConsumer
{
	bool ConsumeResourceSurplus { get; }
}
