// Stand-in for the AI module's record of the prerequisite flags that failed.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct PrerequisitesSnapshot
	{
		public string[] Failures { get; set; }
	}
}
