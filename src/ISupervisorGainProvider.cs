/// <summary>
/// Exposes an array of supervisor gains.
/// </summary>
public interface ISupervisorGainProvider
{
	SupervisorGain[] SupervisorGains { get; }
}
