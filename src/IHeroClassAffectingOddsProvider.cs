/// <summary>
/// Exposes one read-only string property, AffectedBy, and nothing more.
/// </summary>
public interface IHeroClassAffectingOddsProvider
{
	string AffectedBy
	{
		get;
	}
}
