/// <summary>
/// Callback taking two ints, an event index and a parameter index.
/// </summary>
public delegate void DiscoveryRendererServiceOnEvent(int eventIndex, int paramIndex);
