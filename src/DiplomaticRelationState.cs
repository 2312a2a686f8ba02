/*
 * Describes a relation state, loaded as a datatable element with the ability changes it brings,
 * and ranks states by name for comparison. The rank table maps each known major or minor state
 * name to a value from 0 (war, minor war, dead minor) to 6 (team). Major and minor names of like
 * standing share a value, e.g. Peace and Brainwashed are both 4, and Alliance and Integrated are
 * both 5.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A diplomatic state between two empires (war, peace, ...). States are ordered from the most
/// hostile to the friendliest; GetDiplomaticRelationStateValue gives that order.
/// </summary>
public class DiplomaticRelationState : DatatableElement
{
	public const string VarName = "$DiplomaticRelationState";

	private static readonly Dictionary<StaticString, int> ValueByName = new Dictionary<StaticString, int>
	{
		{ Names.Major.War, 0 },
		{ Names.Minor.War, 0 },
		{ Names.Minor.Dead, 0 },
		{ Names.Major.Unknown, 1 },
		{ Names.Minor.Unknown, 1 },
		{ Names.Major.ColdWar, 2 },
		{ Names.Major.Truce, 3 },
		{ Names.Major.Peace, 4 },
		{ Names.Minor.Brainwashed, 4 },
		{ Names.Major.Alliance, 5 },
		{ Names.Minor.Integrated, 5 },
		{ Names.Major.Team, 6 }
	};

	public DiplomaticRelationState()
	{
	}

	/// <summary>
	/// Builds a state from a name alone, with no ability changes; DiplomaticRelation uses it when a
	/// saved name is not in the database.
	/// </summary>
	public DiplomaticRelationState(StaticString name)
	{
		this.Name = name;
	}

	/// <summary>
	/// The abilities this state gives or takes away when a relation enters it.
	/// </summary>
	public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }

	public bool IsWarState
	{
		get
		{
			// Only the two war names count here; the dead minor state ranks 0 like war but is not
			// a war state.
			return this.Name == Names.Major.War || this.Name == Names.Minor.War;
		}
	}

	public static int GetDiplomaticRelationStateValue(StaticString stateName)
	{
		int value;
		// Null, empty or unlisted names give 1, the rank of the Unknown states, so e.g. an
		// unlisted name ranks above war and below cold war.
		return (!StaticString.IsNullOrEmpty(stateName) && DiplomaticRelationState.ValueByName.TryGetValue(stateName, out value)) ? value : 1;
	}

	public static class Names
	{
		public static class Major
		{
			public static readonly StaticString Unknown = new StaticString("DiplomaticRelationStateUnknown");

			public static readonly StaticString War = new StaticString("DiplomaticRelationStateWar");

			public static readonly StaticString ColdWar = new StaticString("DiplomaticRelationStateColdWar");

			public static readonly StaticString Truce = new StaticString("DiplomaticRelationStateTruce");

			public static readonly StaticString Peace = new StaticString("DiplomaticRelationStatePeace");

			public static readonly StaticString Alliance = new StaticString("DiplomaticRelationStateAlliance");

			public static readonly StaticString Team = new StaticString("DiplomaticRelationStateTeam");
		}

		public static class Minor
		{
			public static readonly StaticString Unknown = new StaticString("DiplomaticRelationStateMinorUnknown");

			public static readonly StaticString War = new StaticString("DiplomaticRelationStateMinorWar");

			public static readonly StaticString Dead = new StaticString("DiplomaticRelationStateMinorDead");

			public static readonly StaticString Integrated = new StaticString("DiplomaticRelationStateMinorIntegrated");

			public static readonly StaticString Brainwashed = new StaticString("DiplomaticRelationStateMinorBrainwashed");
		}
	}
}
