/*
 * Picks an outcome for a ground battle on behalf of an empire, carrying the battle GUID, an
 * outcome name and a Validate flag. Unlike the other orders here, it derives from the framework
 * Order and passes an empire index to the base constructor. The first constructor takes a ready
 * outcome name. The second turns a keyword into the name of a matching outcome definition by
 * looking up the battle and scanning the outcome database.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class OrderSelectGroundBattleOutcome : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSelectGroundBattleOutcome";

	public override StaticString Path
	{
		get
		{
			return OrderSelectGroundBattleOutcome.AuthenticationPath;
		}
	}

	[Flow(Control.PostInitialization)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Ungroupable)]
	public StaticString OutcomeName { get; private set; }

	[Flow(Control.Ungroupable)]
	public bool Validate { get; private set; }

	public OrderSelectGroundBattleOutcome(int empireIndex, GameEntityGUID groundBattleGUID, StaticString outcomeName, bool validate) : base(empireIndex)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.OutcomeName = outcomeName;
		this.Validate = validate;
	}

	/// <summary>
	/// Validate ends up true whenever the battle is found, even if no definition matched and the
	/// keyword was kept as the name.
	/// </summary>
	public OrderSelectGroundBattleOutcome(int empireIndex, ulong groundBattleGUID, string outcomeType) : base(empireIndex)
	{
		this.GroundBattleGUID = groundBattleGUID;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		GroundBattle groundBattle;
		if (!service.TryGetValue(groundBattleGUID, out groundBattle))
		{
			// If the battle is not found, the raw keyword is used as the outcome name and Validate stays false.
			this.OutcomeName = outcomeType;
			return;
		}
		IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
		Game.AssertNotNull(database);
		// Only definitions valid for this battle count, and the first valid one whose type matches
		// the keyword wins; its Name, not the keyword, becomes OutcomeName. For the keyword
		// "Loot", a valid capture definition is skipped, and the first valid loot definition in
		// database order supplies the name.
		foreach (GroundBattleOutcomeDefinition groundBattleOutcomeDefinition in database)
		{
			if (groundBattleOutcomeDefinition.IsValid(groundBattle, null))
			{
				if (groundBattleOutcomeDefinition is GroundBattleOutcomeCaptureDefinition && outcomeType == "Capture")
				{
					this.OutcomeName = groundBattleOutcomeDefinition.Name;
					break;
				}
				if (groundBattleOutcomeDefinition is GroundBattleOutcomeCreateGhostDefinition && outcomeType == "CreateGhost")
				{
					this.OutcomeName = groundBattleOutcomeDefinition.Name;
					break;
				}
				if (groundBattleOutcomeDefinition is GroundBattleOutcomeLootDefinition && outcomeType == "Loot")
				{
					this.OutcomeName = groundBattleOutcomeDefinition.Name;
					break;
				}
				if (groundBattleOutcomeDefinition is GroundBattleOutcomeRazeDefinition && outcomeType == "Raze")
				{
					this.OutcomeName = groundBattleOutcomeDefinition.Name;
					break;
				}
				if (groundBattleOutcomeDefinition is GroundBattleOutcomeRazeGhostDefinition && outcomeType == "RazeGhost")
				{
					this.OutcomeName = groundBattleOutcomeDefinition.Name;
					break;
				}
			}
		}
		// This fallback relies on OutcomeName still being unset when the loop ends without a
		// match.
		if (this.OutcomeName == null)
		{
			this.OutcomeName = outcomeType;
		}
		this.Validate = true;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.OutcomeName);
		writer.Write(this.Validate);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.OutcomeName = reader.ReadString();
		this.Validate = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}; GroundBattleGUID:{1}, OutcomeName:{2}, Validate:{3}", new object[]
		{
			base.ToString(),
			this.GroundBattleGUID,
			this.OutcomeName,
			this.Validate
		});
	}
}
