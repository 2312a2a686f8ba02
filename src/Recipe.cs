/*
 * A constructible recipe that belongs to one empire and one recipe slot. It is built from
 * ingredient and special-effect definitions. Costs and supervisor gains are added up from the
 * ingredients on first read and then cached. Descriptors combine the slot definition's effects
 * with each ingredient's effects. Saving writes the ingredients and special effects as name
 * references, and loading looks those names up in their databases. The recipe is available only to
 * its own empire, on a colonized star system whose level lines up with the slot index and which
 * can still level up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class Recipe : IConstructible, Cyrotor.Serialization.ISerializable, IGameEntity, IDisposable, ICategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, Cyrotor.Unity.Framework.IPrerequisiteProvider, IMetaPrerequisiteProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IDescriptorEffectInQueueProvider, ISupervisorGainProvider, IDescriptorEffectProvider
{
	/// <summary>
	/// Serializes only a Name attribute, so that ingredients and special effects are saved by name
	/// instead of as full definitions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	private struct ReferenceSerializer : Cyrotor.Serialization.ISerializable
	{
		public Cyrotor.StaticString Name
		{
			get;
			private set;
		}

		public ReferenceSerializer(Cyrotor.StaticString name)
		{
			// A struct constructor must fully assign the struct before calling a member such as
			// the property setter, so the struct is reset to its default first.
			this = default(Recipe.ReferenceSerializer);
			this.Name = name;
		}

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			// The same call writes the current name or returns the name that was read, depending
			// on the serializer's mode.
			this.Name = serializer.SerializeAttribute<Cyrotor.StaticString>("Name", this.Name);
		}

		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
		}
	}

	public static readonly Cyrotor.StaticString ReadOnlyCategory = "CategoryRecipeImprovement";

	public static readonly Cyrotor.StaticString ReadOnlyScoreProvider = "RecipeImprovementBuilt";

	public static readonly Cyrotor.StaticString ReadOnlyDefaultClass = "ClassColonizedStarSystem";

	private Cyrotor.Unity.Framework.Prerequisite[] prerequisites;

	/// <summary>
	/// An empty value means the name has not been built yet. See Name.
	/// </summary>
	private string name = string.Empty;

	private string shortName = string.Empty;

	private MetaPrerequisite[] metaPrerequisites;

	private Cyrotor.Unity.Simulation.SimulationDescriptor[] inProgressDescriptors;

	private Cyrotor.Unity.Simulation.SimulationDescriptor[] queuedDescriptors;

	private SupervisorGain[] aggregatedSupervisorGains;

	private bool disposed;

	private ICost[] aggregatedCosts;

	private CostReduction[] costReductions;

	public Cyrotor.StaticString Category
	{
		get
		{
			return Recipe.ReadOnlyCategory;
		}
	}

	public Cyrotor.Unity.Simulation.SimulationDescriptor[] InProgressDescriptors
	{
		get
		{
			// The empty array is created on first read, so callers iterating the result never get
			// null.
			if (this.inProgressDescriptors == null)
			{
				this.inProgressDescriptors = new Cyrotor.Unity.Simulation.SimulationDescriptor[0];
			}
			return this.inProgressDescriptors;
		}
	}

	public Cyrotor.Unity.Simulation.SimulationDescriptor[] QueuedDescriptors
	{
		get
		{
			if (this.queuedDescriptors == null)
			{
				this.queuedDescriptors = new Cyrotor.Unity.Simulation.SimulationDescriptor[0];
			}
			return this.queuedDescriptors;
		}
	}

	public EntityActionDefinition ConstructionQueueEntityActionDefinition
	{
		get
		{
			return null;
		}
	}

	public Cyrotor.StaticString DefaultClassInQueue
	{
		get
		{
			return this.DefaultClass;
		}
	}

	public bool Hidden
	{
		get
		{
			return false;
		}
	}

	public int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}

	public Cyrotor.Tags IgnoreContextTags
	{
		get
		{
			return null;
		}
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			return null;
		}
	}

	public int EmpireIndex
	{
		get;
		private set;
	}

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	public Cyrotor.Unity.Framework.Prerequisite[] Prerequisites
	{
		get
		{
			if (this.prerequisites == null)
			{
				this.prerequisites = new Cyrotor.Unity.Framework.Prerequisite[0];
			}
			return this.prerequisites;
		}
	}

	public MetaPrerequisite[] MetaPrerequisites
	{
		get
		{
			if (this.metaPrerequisites == null)
			{
				this.metaPrerequisites = new MetaPrerequisite[0];
			}
			return this.metaPrerequisites;
		}
	}

	public Cyrotor.StaticString Name
	{
		get
		{
			if (string.IsNullOrEmpty(this.name))
			{
				// For example, EmpireIndex 2 with SlotIndex 0 gives ShortName "Recipe1" and Name
				// "Empire2Recipe1". The value is cached, so later changes to EmpireIndex or
				// SlotIndex do not alter it.
				this.name = "Empire" + this.EmpireIndex + (string)this.ShortName;
			}
			return (Cyrotor.StaticString)this.name;
		}
	}

	public Cyrotor.StaticString ShortName
	{
		get
		{
			if (string.IsNullOrEmpty(this.shortName))
			{
				// The short name numbers slots from 1, so SlotIndex 0 becomes "Recipe1".
				this.shortName = "Recipe" + (this.SlotIndex + 1);
			}
			return (Cyrotor.StaticString)this.shortName;
		}
	}

	public Cyrotor.StaticString ScoreProviderReference
	{
		get
		{
			return Recipe.ReadOnlyScoreProvider;
		}
	}

	public bool Stackable
	{
		get
		{
			return false;
		}
	}

	public RecipeIngredientDefinition[] Ingredients
	{
		get;
		private set;
	}

	public RecipeSpecialEffectDefinition[] SpecialEffects
	{
		get;
		private set;
	}

	public Cyrotor.StaticString SubCategory
	{
		get
		{
			return Cyrotor.StaticString.Empty;
		}
	}

	public Cyrotor.Tags Tags
	{
		get;
		protected set;
	}

	public ICost[] Costs
	{
		get
		{
			// Built once from the Ingredients present at first read, and nothing here clears it.
			// Each RecipeIngredientCost is copied with this recipe's SlotIndex substituted into
			// it. Other cost types are passed to CostHelper.AddCost unchanged.
			if (this.aggregatedCosts == null)
			{
				List<ICost> list = new List<ICost>();
				foreach (RecipeIngredientDefinition recipeIngredientDefinition in this.Ingredients)
				{
					for (int j = 0; j < recipeIngredientDefinition.Costs.Length; j++)
					{
						ICost cost = recipeIngredientDefinition.Costs[j];
						RecipeIngredientCost recipeIngredientCost = cost as RecipeIngredientCost;
						if (recipeIngredientCost != null)
						{
							cost = new RecipeIngredientCost(recipeIngredientCost, this.SlotIndex);
						}
						CostHelper.AddCost(cost, ref list);
					}
				}
				this.aggregatedCosts = list.ToArray();
			}
			return this.aggregatedCosts;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			if (this.costReductions == null)
			{
				this.costReductions = new CostReduction[0];
			}
			return this.costReductions;
		}
		protected set
		{
			this.costReductions = value;
		}
	}

	public float BuyoutCostModifier
	{
		get;
		protected set;
	}

	public RecipeValidityState Validity
	{
		get;
		private set;
	}

	public int SlotIndex
	{
		get;
		private set;
	}

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return Recipe.ReadOnlyDefaultClass;
		}
	}

	public SupervisorGain[] SupervisorGains
	{
		get
		{
			// Weights are summed by gain name across all ingredients. For example, two ingredients
			// that both give "X", with weights 0.5 and 1, produce a single gain "X" of 1.5.
			// Ingredients with null SupervisorGains are skipped. The result is cached after the
			// first read.
			if (this.aggregatedSupervisorGains == null)
			{
				Dictionary<Cyrotor.StaticString, float> dictionary = new Dictionary<Cyrotor.StaticString, float>();
				for (int i = 0; i < this.Ingredients.Length; i++)
				{
					RecipeIngredientDefinition recipeIngredientDefinition = this.Ingredients[i];
					if (recipeIngredientDefinition.SupervisorGains != null)
					{
						for (int j = 0; j < recipeIngredientDefinition.SupervisorGains.Length; j++)
						{
							if (dictionary.ContainsKey(recipeIngredientDefinition.SupervisorGains[j].Name))
							{
								dictionary[recipeIngredientDefinition.SupervisorGains[j].Name] += recipeIngredientDefinition.SupervisorGains[j].Weight;
							}
							else
							{
								dictionary.Add(recipeIngredientDefinition.SupervisorGains[j].Name, recipeIngredientDefinition.SupervisorGains[j].Weight);
							}
						}
					}
				}
				int gainIndex = 0;
				this.aggregatedSupervisorGains = new SupervisorGain[dictionary.Count];
				foreach (KeyValuePair<Cyrotor.StaticString, float> keyValuePair in dictionary)
				{
					// The array order follows the dictionary's enumeration order, not the order of
					// the ingredients.
					this.aggregatedSupervisorGains[gainIndex++] = new SupervisorGain(keyValuePair.Key, keyValuePair.Value);
				}
			}
			return this.aggregatedSupervisorGains;
		}
	}

	public Recipe(int empireIndex, GameEntityGUID guid, RecipeIngredientDefinition[] ingredients, RecipeSpecialEffectDefinition[] specialEffects, int slotIndex, RecipeValidityState validity)
	{
		this.EmpireIndex = empireIndex;
		this.GUID = guid;
		this.Ingredients = ingredients;
		this.SpecialEffects = specialEffects;
		this.Validity = validity;
		this.SlotIndex = slotIndex;
		// Every recipe built through this constructor carries the no-buyout tag.
		this.Tags = new Cyrotor.Tags(new object[]
		{
			ConstructibleTags.TagNoBuyout.ToString()
		});
	}

	/// <summary>
	/// Leaves every member unset. SerializeAttributes and SerializeElements fill them, as
	/// RecipeSlot does when it reads a Recipe element.
	/// </summary>
	public Recipe()
	{
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptorsInQueue()
	{
		// Returns InProgressDescriptors, which stays empty here, and does not return
		// QueuedDescriptors.
		return this.InProgressDescriptors;
	}

	public bool IsAvailableOnContext(Empire empire, IGameEntity context)
	{
		Game.AssertNotNull(empire);
		bool result;
		if (this.EmpireIndex != empire.Index)
		{
			result = false;
		}
		else
		{
			ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
			if (colonizedStarSystem == null)
			{
				result = false;
			}
			else
			{
				Game.AssertNotNull(colonizedStarSystem.LevelUpRule);
				// The slot lines up with the system's level minus one. For example, a level 3
				// system matches SlotIndex 2, and only if its LevelUpRule still allows leveling up
				// from level 3.
				result = (colonizedStarSystem.Level - 1 == this.SlotIndex && colonizedStarSystem.LevelUpRule.CanLevelUp(colonizedStarSystem.Level));
			}
		}
		return result;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void NotifyConstructionUsage(Construction construction, bool usage)
	{
	}

	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		// SlotIndex is stored under the "TechnologyEraNumber" key. That key must stay as it is for
		// data written with it to read back.
		this.SlotIndex = serializer.SerializeAttribute<int>("TechnologyEraNumber", this.SlotIndex);
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
	}

	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		List<Recipe.ReferenceSerializer> ingredientReferences = new List<Recipe.ReferenceSerializer>();
		List<Recipe.ReferenceSerializer> specialEffectReferences = new List<Recipe.ReferenceSerializer>();
		// In write mode the reference lists are filled from the current definitions. In read mode
		// they start empty and are replaced by what the serializer returns.
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Write)
		{
			foreach (RecipeIngredientDefinition recipeIngredientDefinition in this.Ingredients)
			{
				ingredientReferences.Add(new Recipe.ReferenceSerializer(recipeIngredientDefinition.Name));
			}
			foreach (RecipeSpecialEffectDefinition recipeSpecialEffectDefinition in this.SpecialEffects)
			{
				specialEffectReferences.Add(new Recipe.ReferenceSerializer(recipeSpecialEffectDefinition.Name));
			}
		}
		ingredientReferences = serializer.SerializeElement<Recipe.ReferenceSerializer>("IngredientReferences", ingredientReferences);
		specialEffectReferences = serializer.SerializeElement<Recipe.ReferenceSerializer>("SpecialEffectsReferences", specialEffectReferences);
		// On read, each name is resolved through its database. A name that is not found is logged
		// and dropped, so the rebuilt arrays can be shorter than the saved lists.
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
		{
			Cyrotor.Unity.Framework.IDatabase<RecipeIngredientDefinition> ingredientDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeIngredientDefinition>(false);
			Cyrotor.Unity.Framework.IDatabase<RecipeSpecialEffectDefinition> specialEffectDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeSpecialEffectDefinition>(false);
			List<RecipeIngredientDefinition> resolvedIngredients = new List<RecipeIngredientDefinition>();
			List<RecipeSpecialEffectDefinition> resolvedSpecialEffects = new List<RecipeSpecialEffectDefinition>();
			foreach (Recipe.ReferenceSerializer ingredientReference in ingredientReferences)
			{
				RecipeIngredientDefinition resolvedIngredient;
				if (ingredientDatabase.TryGetValue(ingredientReference.Name, out resolvedIngredient))
				{
					resolvedIngredients.Add(resolvedIngredient);
				}
				else
				{
					Cyrotor.Diagnostics.LogError("Could not deserialize recipe : ingredient {0} not in database.", new object[]
					{
						ingredientReference.Name
					});
				}
			}
			foreach (Recipe.ReferenceSerializer specialEffectReference in specialEffectReferences)
			{
				RecipeSpecialEffectDefinition resolvedSpecialEffect;
				if (specialEffectDatabase.TryGetValue(specialEffectReference.Name, out resolvedSpecialEffect))
				{
					resolvedSpecialEffects.Add(resolvedSpecialEffect);
				}
				else
				{
					Cyrotor.Diagnostics.LogError("Could not deserialize recipe : special effect {0} not in database.", new object[]
					{
						specialEffectReference.Name
					});
				}
			}
			this.Ingredients = resolvedIngredients.ToArray();
			this.SpecialEffects = resolvedSpecialEffects.ToArray();
		}
		// Tags are serialized after the references in both modes, so the element order stays the
		// same for reading and writing.
		this.Tags = serializer.SerializeElement<Cyrotor.Tags>("Tags", this.Tags);
	}

	public bool IsAffordable(Empire empire)
	{
		if (this.Costs != null)
		{
			for (int i = 0; i < this.Costs.Length; i++)
			{
				// Each aggregated cost is checked against Gui.PlayerEmpire, and the loop stops at
				// the first cost that cannot be afforded. With no costs, the result is true.
				if (!DepartmentOfTheTreasury.CanAffordCost(Gui.PlayerEmpire, this, this.Costs[i], (InterpreterContext)null))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool HasTheseIngredients(List<RecipeIngredientDefinition> ingredients)
	{
		bool result;
		// This compares counts first and then checks that each of the recipe's ingredients is in
		// the list. Duplicates are not matched one for one: a recipe of [A, A] against the list
		// [A, B] returns true.
		if (this.Ingredients.Length != ingredients.Count)
		{
			result = false;
		}
		else
		{
			for (int i = 0; i < this.Ingredients.Length; i++)
			{
				if (!ingredients.Contains(this.Ingredients[i]))
				{
					return false;
				}
			}
			result = true;
		}
		return result;
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		List<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptors = new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();
		// The slot definition is looked up by SlotIndex within the name-sorted slot definitions.
		// Its effects come first, followed by each ingredient's effects in ingredient order.
		RecipeSlotDefinition recipeSlotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(this.SlotIndex);
		Game.AssertNotNull(recipeSlotDefinition);
		descriptors.AddRange(recipeSlotDefinition.EffectDescriptors);
		for (int i = 0; i < this.Ingredients.Length; i++)
		{
			descriptors.AddRange(this.Ingredients[i].EffectDescriptors);
		}
		return descriptors;
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetSpecialDescriptors()
	{
		List<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptors = new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();
		// Special-effect descriptors are kept apart from GetDescriptors and are returned only
		// here.
		for (int i = 0; i < this.SpecialEffects.Length; i++)
		{
			descriptors.AddRange(this.SpecialEffects[i].EffectDescriptors);
		}
		return descriptors;
	}

	private void Dispose(bool disposing)
	{
		// A second call does nothing. Only the array entries are nulled, not the arrays
		// themselves, so Length stays valid. The lazily built aggregatedCosts and
		// aggregatedSupervisorGains caches are left alone.
		if (!this.disposed)
		{
			if (disposing)
			{
				if (this.Ingredients != null)
				{
					for (int i = 0; i < this.Ingredients.Length; i++)
					{
						this.Ingredients[i] = null;
					}
				}
				if (this.SpecialEffects != null)
				{
					for (int j = 0; j < this.SpecialEffects.Length; j++)
					{
						this.SpecialEffects[j] = null;
					}
				}
				if (this.costReductions != null)
				{
					for (int k = 0; k < this.costReductions.Length; k++)
					{
						this.costReductions[k] = null;
					}
				}
				this.disposed = true;
			}
		}
	}
}
