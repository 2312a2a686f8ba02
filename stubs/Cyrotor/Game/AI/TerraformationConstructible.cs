// Stand-in for the AI module's record of one terraformation an empire could start on a planet.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct TerraformationConstructible
	{
		public string Constructible { get; set; }

		public ulong PlanetGuid { get; set; }
	}
}
