/// <summary>
/// Callback with no arguments and no result; handlers receive no data.
/// </summary>
public delegate void DiscoveryRendererServiceOnSequenceEnd();
