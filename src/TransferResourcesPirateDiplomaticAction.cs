/*
 * Moves resources between an empire and the pirate empire as a diplomatic action. The server
 * computes the amount from the definition, and the binary serialization carries it to clients.
 * Client initialize picks the pirate's treasury when giving to the pirates, otherwise the
 * empire's, and transfers that amount for the empire. It records each computed cost in a matching
 * empire property, may start a temporary effect on the pirates and refreshes them. When the empire
 * buys pirate marks it also increases the bought-marks counter and raises an event.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class TransferResourcesPirateDiplomaticAction : PirateDiplomaticAction
{

	public static readonly StaticString SupportActionDefinitionReference = "SupportPirateAction";

	private float amount;

	public TransferResourcesPirateDiplomaticAction(ulong entityActionID, TransferResourcesPirateDiplomaticActionDefinition definition, Empire empire)
		: base(entityActionID, definition, empire)
	{ }

	protected TransferResourcesPirateDiplomaticAction()
	{ }

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		// The amount is appended after the base data, and Deserialize reads it back at the same
		// position.
		writer.Write(this.amount);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		this.amount = reader.ReadSingle();
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}

		var definition = this.Definition as TransferResourcesPirateDiplomaticActionDefinition;
		Diagnostics.Assert(definition != null);

		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Diagnostics.Assert(piratesManagementService != null);

		// The amount is computed only here on the server; clients get it only through Deserialize.
		this.amount = definition.GetAmount(base.Empire, piratesManagementService.PirateEmpire);
		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();

		var definition = this.Definition as TransferResourcesPirateDiplomaticActionDefinition;
		Diagnostics.Assert(definition != null);

		DepartmentOfTheTreasury departmentOfTheTreasury;
		if (definition.GiveToPirate)
		{
			departmentOfTheTreasury = base.PirateEmpire.GetAgency<DepartmentOfTheTreasury>();
		}
		else
		{
			departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		}

		Diagnostics.Assert(departmentOfTheTreasury != null);
		departmentOfTheTreasury.TryTransferResources(base.Empire, definition.ResourceName, this.amount);
		if (computedCosts != null)
		{
			Empire empire = departmentOfTheTreasury.Empire as Empire;
			for (int i = 0; i < computedCosts.Length; i++)
			{
				// The property name joins the cost resource and the transferred resource; a cost
				// paid in A for resource B sets "ACostOfLastB".
				StaticString propertyName = (StaticString)string.Format("{0}CostOfLast{1}", computedCosts[i].ResourceName, definition.ResourceName);
				// Costs with no matching property on the empire are skipped rather than created.
				if (!empire.HasProperty(propertyName))
				{
					continue;
				}
				float propertyValue = computedCosts[i].Value;
				empire.SetPropertyBaseValue(propertyName, propertyValue);
			}
		}
		if (definition.TemporaryEffectReference != null)
		{
			DepartmentOfDevelopment departmentOfDevelopment = base.PirateEmpire.GetAgency<DepartmentOfDevelopment>();

			Diagnostics.Assert(departmentOfDevelopment != null);
			departmentOfDevelopment.StartTemporaryEffect(definition.TemporaryEffectReference.Name, base.PirateEmpire);
		}
		base.PirateEmpire.Refresh();
		// Only when the empire receives pirate marks: a bought total of 20 plus an amount of 5
		// gives 25, then the empire refreshes and the event is raised.
		if (definition.ResourceName == DepartmentOfTheTreasury.Resources.PirateMarks && !definition.GiveToPirate)
		{
			float pirateMarksBought = base.Empire.GetPropertyValue(SimulationProperties.Empire.PirateMarksBought);
			base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.PirateMarksBought, pirateMarksBought + this.amount);
			base.Empire.Refresh();
			Cyrotor.Unity.Event.IEventService service = Services.GetService<Cyrotor.Unity.Event.IEventService>();

			Diagnostics.Assert(service != null);
			service.Notify(new EventPirateMarkBought(base.Empire));
		}
	}
}
