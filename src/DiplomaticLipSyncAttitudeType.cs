/// <summary>
/// Attitude a diplomatic portrait takes while it speaks; Unset keeps the current one.
/// </summary>
public enum DiplomaticLipSyncAttitudeType
{
	Unset
}
