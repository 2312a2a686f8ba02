using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A ship design an empire builds from: its model and revision, its names, its role, and how many
/// ships use it.
/// </summary>
public class ShipDesign : ConstructibleElement, IGameEntity, ISerializable
{
	public const uint ModelInvalid = 0u;

	public static new readonly StaticString ReadOnlyCategory = new StaticString("ShipDesign");

	// Models are numbered from 1; ModelInvalid (0) is never handed out.
	public static uint NextModel = 1u;

	// The medals the design's ships won in battles.
	private readonly List<MedalDefinition> medals = new List<MedalDefinition>();

	private ShipDesign() : this(GameEntityGUID.Zero, ShipDesign.ModelInvalid, 0u)
	{
	}

	public ShipDesign(GameEntityGUID guid, uint model, uint revision) : this(guid, model, revision, revision)
	{
	}

	public ShipDesign(GameEntityGUID guid, uint model, uint revision, uint displayedRevision)
	{
		this.GUID = guid;
		this.Model = model;
		this.Revision = revision;
		this.DisplayedRevision = displayedRevision;
		this.Name = new StaticString(string.Format("ShipDesign#{0}.{1}", model, revision));
		this.Category = ShipDesign.ReadOnlyCategory;
		this.Editable = true;
	}

	public GameEntityGUID GUID { get; private set; }

	public uint Model { get; private set; }

	public uint Revision { get; private set; }

	public uint DisplayedRevision { get; private set; }

	public Empire Empire { get; private set; }

	public string DefaultName { get; set; }

	public string UserName { get; set; }

	public string LocalizedName
	{
		get
		{
			return string.IsNullOrEmpty(this.UserName) ? this.DefaultName : this.UserName;
		}
	}

	public bool Hidden { get; set; }

	public bool Editable { get; set; }

	public int UsageCount { get; set; }

	public ShipRoleDefinition Role { get; private set; }

	/// <summary>
	/// Unlocking a unique design again gives a new model instead of reusing the earlier one.
	/// </summary>
	public bool IsUnique { get; private set; }

	public bool BuildAsFleet { get; private set; }

	public Prerequisite[] UnlockPrerequisites { get; private set; }

	public bool HasUnlockPrerequisites
	{
		get
		{
			return this.UnlockPrerequisites != null && this.UnlockPrerequisites.Length > 0;
		}
	}

	/// <summary>
	/// A built ship reserves a GUID for itself and one for the fleet it may spawn into.
	/// </summary>
	public override int AdditionalGUIDsCount
	{
		get
		{
			return 2;
		}
	}

	// The ship the design reads its values from: its own until one is built from it.
	public Ship Ship { get; set; }

	public static readonly StaticString ShipLevelUpRuleName = new StaticString("ShipLevelUpRule");

	public HullDefinition Hull { get; private set; }

	// The GUI element (title, images) of the design's hull.
	public StaticString HullGuiElementName
	{
		get
		{
			return (this.Hull != null) ? this.Hull.Name : StaticString.Empty;
		}
	}

	/// <summary>
	/// The hull's layout with the modules put in its slots; null without a hull.
	/// </summary>
	public ShipDesignLayout Layout { get; private set; }

	/// <summary>
	/// What the slots' prerequisites are checked against: the design's ship, else its empire.
	/// </summary>
	public PrerequisiteContext SlotPrerequisitesContext
	{
		get
		{
			if (this.Ship != null)
			{
				return new PrerequisiteContext(this.Ship.SimulationObject);
			}

			return new PrerequisiteContext(this.Empire != null ? this.Empire.SimulationObject : null);
		}
	}

	public string CustomSkinName { get; set; }

	public bool IsMothershipDesign
	{
		get
		{
			return this.Hull != null && this.Hull.Size == Ship.ShipSizeMothership;
		}
	}

	/// <summary>
	/// The layout comes from the layout definition named after the hull.
	/// </summary>
	public void SetHull(HullDefinition hull)
	{
		this.Hull = hull;
		this.Layout = null;
		if (hull == null)
		{
			return;
		}
		IDatabase<ShipDesignLayoutDefinition> database = Databases.GetDatabase<ShipDesignLayoutDefinition>(false);
		ShipDesignLayoutDefinition layoutDefinition;
		if (database != null && database.TryGetValue(hull.Name, out layoutDefinition))
		{
			this.Layout = new ShipDesignLayout(layoutDefinition);
		}
	}

	/// <summary>
	/// The hull's layout with, slot by slot, the module named at the same index (none for an empty
	/// or unknown name).
	/// </summary>
	public void SetLayout(HullDefinition hull, ShipRoleDefinition role, StaticString[] moduleNames)
	{
		this.SetHull(hull);
		this.SetRole(role, false);
		if (this.Layout == null || moduleNames == null)
		{
			return;
		}
		IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
		for (int i = 0; i < this.Layout.Slots.Count && i < moduleNames.Length; i++)
		{
			ModuleDefinition moduleDefinition = null;
			if (database != null && !StaticString.IsNullOrEmpty(moduleNames[i]))
			{
				database.TryGetValue(moduleNames[i], out moduleDefinition);
			}
			this.Layout.Slots[i].ModuleDefinition = moduleDefinition;
		}
		List<ICost> costs = new List<ICost>();
		CostHelper.AddCosts(hull.Costs, ref costs);
		foreach (ModuleDefinition moduleDefinition in this.BuildModuleList())
		{
			CostHelper.AddCosts(moduleDefinition.Costs, ref costs);
		}
		this.Costs = costs.ToArray();
		if (this.Ship == null)
		{
			// Until a ship is built from it, the design reads its values from a ship of its own
			// that no garrison holds but the empire's phantom garrison.
			Ship ship = new Ship(this.GUID);
			foreach (SimulationDescriptor descriptor in this.GetDescriptorsToApplyOnShip())
			{
				ship.AddDescriptor(descriptor, true);
			}
			ship.Refresh(true);
			this.Ship = ship;
		}
	}

	/// <summary>
	/// Takes back the hull, role, modules and names of the base design.
	/// </summary>
	public void ResetShipDesign(ShipDesign baseShipDesign)
	{
		this.DefaultName = baseShipDesign.DefaultName;
		this.UserName = baseShipDesign.UserName;
		this.CustomSkinName = baseShipDesign.CustomSkinName;
		StaticString[] moduleNames = new StaticString[(baseShipDesign.Layout != null) ? baseShipDesign.Layout.Slots.Count : 0];
		for (int i = 0; i < moduleNames.Length; i++)
		{
			ModuleDefinition moduleDefinition = baseShipDesign.Layout.Slots[i].ModuleDefinition;
			moduleNames[i] = (moduleDefinition != null) ? moduleDefinition.Name : StaticString.Empty;
		}
		this.SetLayout(baseShipDesign.Hull, baseShipDesign.Role, moduleNames);
	}

	/// <summary>
	/// Takes the definition's name as default name, its flags, and its hull, role and modules; with no
	/// role named, the hull's first one.
	/// </summary>
	public void BuildShipDesignFromDefinition(ShipDesignDefinition definition)
	{
		this.DefaultName = definition.Name;
		this.IsUnique = definition.Unique;
		this.BuildAsFleet = definition.BuildAsFleet;
		this.UnlockPrerequisites = definition.UnlockPrerequisites ?? new Prerequisite[0];
		this.Descriptors = definition.Descriptors;
		HullDefinition hull = definition.GetHullDefinition();
		ShipRoleDefinition role = null;
		IDatabase<ShipRoleDefinition> roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
		if (definition.RoleReference != null && roleDatabase != null)
		{
			roleDatabase.TryGetValue(definition.RoleReference.Name, out role);
		}
		if (role == null && hull != null)
		{
			role = hull.GetFirstAvailableRole(this.Empire);
		}
		StaticString[] moduleNames = new StaticString[(definition.ModuleReferences != null) ? definition.ModuleReferences.Length : 0];
		for (int i = 0; i < moduleNames.Length; i++)
		{
			moduleNames[i] = definition.ModuleReferences[i];
		}
		this.SetLayout(hull, role, moduleNames);
	}

	/// <summary>
	/// The modules put in the layout's slots, in slot order; empty slots are left out.
	/// </summary>
	public List<ModuleDefinition> BuildModuleList()
	{
		List<ModuleDefinition> modules = new List<ModuleDefinition>();
		if (this.Layout != null)
		{
			for (int i = 0; i < this.Layout.Slots.Count; i++)
			{
				if (this.Layout.Slots[i].ModuleDefinition != null)
				{
					modules.Add(this.Layout.Slots[i].ModuleDefinition);
				}
			}
		}
		return modules;
	}

	public void AddMedal(MedalDefinition medalDefinition)
	{
		if (medalDefinition != null)
		{
			this.medals.Add(medalDefinition);
		}
	}

	public LevelUpRuleDefinition GetLevelUpRule()
	{
		IDatabase<LevelUpRuleDefinition> database = Databases.GetDatabase<LevelUpRuleDefinition>(false);
		LevelUpRuleDefinition levelUpRule;
		return (database != null && database.TryGetValue(ShipDesign.ShipLevelUpRuleName, out levelUpRule)) ? levelUpRule : null;
	}

	/// <summary>
	/// The hull's descriptors, the role's (named after it: ships are tagged with their role), then
	/// the design's own.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptorsToApplyOnShip()
	{
		if (this.Hull != null)
		{
			foreach (SimulationDescriptor descriptor in this.Hull.Descriptors)
			{
				yield return descriptor;
			}
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor roleDescriptor;
		if (this.Role != null && database != null && database.TryGetValue(this.Role.Name, out roleDescriptor))
		{
			yield return roleDescriptor;
		}
		foreach (SimulationDescriptor descriptor in this.GetDescriptors())
		{
			yield return descriptor;
		}
	}

	public bool IsValid
	{
		get
		{
			return this.Model != ShipDesign.ModelInvalid && this.Hull != null && this.Role != null && this.Layout != null;
		}
	}

	public void BindEmpire(Empire empire)
	{
		this.Empire = empire;
	}

	public void SetRole(ShipRoleDefinition role, bool refresh = false)
	{
		this.Role = role;
	}

	public void Load()
	{
		if (this.Ship != null && this.Ship.ShipDesign != this)
		{
			this.Ship = null;
		}
	}

	// The design's identity, empire, names and flags, and its hull, role, modules and medals by name; its
	// usage is counted again as its ships load.
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.Model = serializer.SerializeAttribute<uint>("Model", this.Model);
		this.Revision = serializer.SerializeAttribute<uint>("Revision", this.Revision);
		this.DisplayedRevision = serializer.SerializeAttribute<uint>("DisplayedRevision", this.DisplayedRevision);
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.DefaultName = serializer.SerializeAttribute<string>("DefaultName", this.DefaultName);
		this.UserName = serializer.SerializeAttribute<string>("UserName", this.UserName);
		this.CustomSkinName = serializer.SerializeAttribute<string>("CustomSkinName", this.CustomSkinName);
		this.Hidden = serializer.SerializeAttribute<bool>("Hidden", this.Hidden);
		this.Editable = serializer.SerializeAttribute<bool>("Editable", this.Editable);
		this.IsUnique = serializer.SerializeAttribute<bool>("IsUnique", this.IsUnique);
		this.BuildAsFleet = serializer.SerializeAttribute<bool>("BuildAsFleet", this.BuildAsFleet);
		StaticString hullName = serializer.SerializeAttribute<StaticString>("Hull", this.HullGuiElementName);
		StaticString roleName = serializer.SerializeAttribute<StaticString>("Role", (this.Role != null) ? this.Role.Name : StaticString.Empty);
		int empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", (this.Empire != null) ? this.Empire.Index : -1);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			HullDefinition hull;
			ShipRoleDefinition role;
			Databases.GetDatabase<HullDefinition>(false).TryGetValue(hullName, out hull);
			Databases.GetDatabase<ShipRoleDefinition>(false).TryGetValue(roleName, out role);
			this.SetHull(hull);
			this.SetRole(role, false);
			// A design made after the load takes a model of its own.
			ShipDesign.NextModel = System.Math.Max(ShipDesign.NextModel, this.Model + 1u);
			IGameService gameService = Services.GetService<IGameService>();
			if (empireIndex >= 0 && gameService != null && gameService.Game != null)
			{
				this.Empire = ((Game)gameService.Game).Empires[empireIndex];
			}
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		List<StaticString> moduleNames = new List<StaticString>();
		for (int i = 0; this.Layout != null && i < this.Layout.Slots.Count; i++)
		{
			moduleNames.Add((this.Layout.Slots[i].ModuleDefinition != null) ? this.Layout.Slots[i].ModuleDefinition.Name : StaticString.Empty);
		}
		moduleNames = serializer.SerializeElement<StaticString>("Modules", moduleNames, "Module");
		if (serializer.Mode == Serializer.SerializationMode.Read && this.Hull != null)
		{
			this.SetLayout(this.Hull, this.Role, moduleNames.ToArray());
		}
		List<StaticString> medalNames = serializer.SerializeElement<StaticString>("Medals", this.medals.ConvertAll(medal => medal.Name), "Medal");
		IDatabase<MedalDefinition> medalDatabase = Databases.GetDatabase<MedalDefinition>(false);
		MedalDefinition medalDefinition;
		for (int i = 0; serializer.Mode == Serializer.SerializationMode.Read && medalDatabase != null && i < medalNames.Count; i++)
		{
			if (medalDatabase.TryGetValue(medalNames[i], out medalDefinition))
			{
				this.medals.Add(medalDefinition);
			}
		}
	}

	public bool CanBeEditedBy(Empire empire)
	{
		return this.Editable && empire != null && empire == this.Empire;
	}

	public void Dispose()
	{
		this.Ship = null;
		this.Empire = null;
		this.Role = null;
	}

	public override string ToString()
	{
		return string.Format("{0} (model {1} rev. {2})", this.LocalizedName, this.Model, this.Revision);
	}
}
