// Stand-in for the AI module's context synchronization messages: each asks for one kind of game data about an entity and carries the answer back.
namespace Cyrotor.AI.Common.IO.Messages
{
	using System.Collections.Generic;
	using Cyrotor.AI.Common.DataStructure;

	public static class ContextDataSync
	{
		public class SyncPrerequisite : GameStateSyncMessage
		{
			public SyncPrerequisite()
			{
				this.ConstructibleDataSnapshots = new List<ConstructibleDataSnapshot>();
			}

			public List<ConstructibleDataSnapshot> ConstructibleDataSnapshots { get; set; }

			public ulong ContextGuid { get; set; }

			public string ElementType { get; set; }

			public string[] Filters { get; set; }

			public string[] FlagArray { get; set; }

			public bool NeedCosts { get; set; }

			public bool NeedPrerequisites { get; set; }
		}

		public class SyncTechnologies : SyncPrerequisite
		{
			public SyncTechnologies()
			{
				this.TechnologyStates = new List<int>();
				this.AreTradableTechnologies = new List<bool>();
			}

			public List<bool> AreTradableTechnologies { get; set; }

			public List<int> TechnologyStates { get; set; }
		}

		public class SyncDiplomaticAction : GameStateSyncMessage
		{
			public SyncDiplomaticAction()
			{
				this.DiplomaticActionSnapshots = new List<DiplomaticActionSnapshot>();
			}

			public List<DiplomaticActionSnapshot> DiplomaticActionSnapshots { get; set; }

			public ulong MajorEmpireGuid { get; set; }
		}

		public class SyncTerraformationConstructible : GameStateSyncMessage
		{
			public SyncTerraformationConstructible()
			{
				this.TerraformationConstructibles = new List<TerraformationConstructible>();
			}

			public ulong MajorEmpireGuid { get; set; }

			public List<TerraformationConstructible> TerraformationConstructibles { get; set; }
		}

		public class SyncFactionSpecific : GameStateSyncMessage
		{
			public SyncFactionSpecific()
			{
				this.FactionSpecificNames = new List<string>();
				this.FactionSpecificValues = new List<CostsSnapshot>();
			}

			public List<string> FactionSpecificNames { get; set; }

			public List<CostsSnapshot> FactionSpecificValues { get; set; }

			public ulong MajorEmpireGuid { get; set; }
		}

		public class SyncHonorAction : GameStateSyncMessage
		{
			public SyncHonorAction()
			{
				this.HonorActionSnapshots = new List<HonorActionSnapshot>();
			}

			public List<HonorActionSnapshot> HonorActionSnapshots { get; set; }

			public ulong MajorEmpireGuid { get; set; }
		}

		public class SyncDiplomaticTerm : GameStateSyncMessage
		{
			public SyncDiplomaticTerm()
			{
				this.DiplomaticTerms = new List<DiplomaticTermDataSnapshot>();
			}

			public List<DiplomaticTermDataSnapshot> DiplomaticTerms { get; set; }

			public ulong ReferenceGuid { get; set; }
		}

		public class SyncRecipeCost : GameStateSyncMessage
		{
			public SyncRecipeCost()
			{
				this.RecipeGuids = new List<ulong>();
				this.RecipeCosts = new List<CostsSnapshot>();
			}

			public ulong MajorEmpireGuid { get; set; }

			public List<CostsSnapshot> RecipeCosts { get; set; }

			public List<ulong> RecipeGuids { get; set; }
		}

		public class SyncQuestActionGain : GameStateSyncMessage
		{
			public SyncQuestActionGain()
			{
				this.GainsPerObjectiveSet = new List<GainsSnapshot[]>();
			}

			public int EmpireIndex { get; set; }

			public List<GainsSnapshot[]> GainsPerObjectiveSet { get; set; }

			public ulong QuestInstanceID { get; set; }
		}

		public class SyncTradable : GameStateSyncMessage
		{
			public SyncTradable()
			{
				this.PricePerEmpireIndex = new Dictionary<int, TradableUnitaryPriceSnapshot>();
			}

			public enum TradablePriceType
			{
				Buyout,
				Sellout
			}

			public Dictionary<int, TradableUnitaryPriceSnapshot> PricePerEmpireIndex { get; set; }

			public SyncTradable.TradablePriceType PriceType { get; set; }

			public ulong TradableId { get; set; }
		}

		public class SyncElementGain : GameStateSyncMessage
		{
			public string ElementName { get; set; }

			public string ElementType { get; set; }

			public GainsSnapshot Gains { get; set; }
		}

		public class SyncShipCosts : GameStateSyncMessage
		{
			public CostsSnapshot BattleshipCosts { get; set; }

			public CostsSnapshot BattleshipRetrofitCosts { get; set; }

			public CostsSnapshot CitadelCosts { get; set; }

			public ulong EmpireGuid { get; set; }

			public CostsSnapshot ObliteratorCosts { get; set; }

			public CostsSnapshot ObliteratorFireCost { get; set; }

			public CostsSnapshot ObliteratorRetrofitCosts { get; set; }

			public CostsSnapshot RepairCosts { get; set; }

			public CostsSnapshot RetrofitCosts { get; set; }

			public ulong ShipGuid { get; set; }
		}

		public class SyncWreckedMotherShipCosts : GameStateSyncMessage
		{
			public SyncWreckedMotherShipCosts()
			{
				this.CostByEmpireIndex = new Dictionary<int, CostsSnapshot>();
			}

			public Dictionary<int, CostsSnapshot> CostByEmpireIndex { get; set; }

			public ulong ShipGuid { get; set; }
		}

		public class SyncOutpostAction : GameStateSyncMessage
		{
			public SyncOutpostAction()
			{
				this.OutpostActionSnapshots = new List<OutpostActionSnapshot>();
			}

			public List<OutpostActionSnapshot> OutpostActionSnapshots { get; set; }

			public ulong OutpostGuid { get; set; }
		}

		public class SyncElectionAction : GameStateSyncMessage
		{
			public SyncElectionAction()
			{
				this.ElectionActionData = new List<ElectionActionDataSnapshot>();
			}

			public List<ElectionActionDataSnapshot> ElectionActionData { get; set; }

			public ulong EmpireGuid { get; set; }
		}
	}
}
