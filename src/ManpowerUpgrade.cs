/*
 * Names one manpower upgrade and finds its definition through the empire's defense agency. From
 * that definition it checks validity and evaluates costs against the empire's simulation object.
 * Applying asks the agency to unlock the upgrade by name. The cost is computed once and cached,
 * then travels with the name through Pack and Unpack in ManpowerRedistribution's cost format.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Unlocks a manpower upgrade by name: valid while it is known, locked-free (prerequisites met)
/// and not yet unlocked; it costs the definition's costs.
/// </summary>
public class ManpowerUpgrade : ManpowerOperation
{
	public static readonly int Id = 2;

	private ConstructionResourceStock[] cost;

	/// <summary>
	/// Leaves the name null for Unpack to fill.
	/// </summary>
	public ManpowerUpgrade()
	{
	}

	public ManpowerUpgrade(string upgradeName)
	{
		this.UpgradeName = upgradeName;
	}

	public string UpgradeName { get; private set; }

	public override int OperationId
	{
		get
		{
			return ManpowerUpgrade.Id;
		}
	}

	public override ConstructionResourceStock[] Cost
	{
		get
		{
			return this.cost ?? new ConstructionResourceStock[0];
		}
	}

	public override bool CheckValidity(Empire empire)
	{
		ManpowerUpgradeDefinition definition = this.GetDefinition(empire);
		return definition != null && !definition.IsUnlocked(empire) && PrerequisiteHelper.CheckPrerequisites(empire.SimulationObject, definition);
	}

	public override void ComputeCost(Empire empire, bool overwrite = false)
	{
		if (this.cost != null && !overwrite)
		{
			return;
		}
		ManpowerUpgradeDefinition definition = this.GetDefinition(empire);
		// An unknown upgrade, or one with no costs, is priced as an empty array, so the cached
		// cost is not null afterwards.
		if (definition == null || definition.Costs == null)
		{
			this.cost = new ConstructionResourceStock[0];
			return;
		}
		// Each cost formula is evaluated with the empire's simulation object registered under the
		// context name.
		InterpreterContext context = new InterpreterContext();
		context.Register(InterpreterContext.ContextName, empire.SimulationObject);
		this.cost = new ConstructionResourceStock[definition.Costs.Length];
		for (int i = 0; i < definition.Costs.Length; i++)
		{
			this.cost[i] = new ConstructionResourceStock(definition.Costs[i].ResourceName, definition.Costs[i].GetValue(context));
		}
	}

	public override void ApplyEffect(Empire empire)
	{
		empire.GetAgency<DepartmentOfDefense>().UnlockManpowerUpgrade(this.UpgradeName);
	}

	public override void Pack(BinaryWriter writer)
	{
		// A null name is written as an empty string, which GetDefinition then treats as no
		// upgrade.
		writer.Write(this.UpgradeName ?? string.Empty);
		ManpowerRedistribution.PackCost(writer, this.cost);
	}

	public override void Unpack(BinaryReader reader)
	{
		this.UpgradeName = reader.ReadString();
		this.cost = ManpowerRedistribution.UnpackCost(reader);
	}

	private ManpowerUpgradeDefinition GetDefinition(Empire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		ManpowerUpgradeDefinition definition;
		return (agency != null && !string.IsNullOrEmpty(this.UpgradeName) && agency.TryGetManpowerUpgrade(this.UpgradeName, out definition)) ? definition : null;
	}
}
