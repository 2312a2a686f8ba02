// Stand-in for the AI module's player execution modes (two naming sets for the same three modes).
namespace Cyrotor.AI.Common
{
	public enum AIPlayerExecutionMode
	{
		Normal = 0,
		Slave = 1,
		AIControlled = 2,
		NOT_ACTIVATED = Normal,
		ARTIFICIAL_STUPIDITY = Slave,
		ARTIFICIAL_INTELLIGENCE = AIControlled
	}
}
