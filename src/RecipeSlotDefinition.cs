/*
 * Describes a recipe slot read from XML: how many ingredients it takes, prerequisites drawn from
 * five element kinds, and effect descriptor references resolved when first read.
 * GetRecipeSlotDefinition maps a slot index to a definition by sorting every definition in the
 * database by name. Recipe relies on this when it gathers descriptors and works out availability.
 * PostDeserialization makes sure the descriptor reference array is never null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class RecipeSlotDefinition : UnlockDatatableElement, Cyrotor.Unity.Framework.IPrerequisiteProvider
{
	private Cyrotor.Unity.Simulation.SimulationDescriptor[] effectDescriptors;

	[XmlAttribute(AttributeName = "NumberOfIngredients", Type = typeof(int))]
	public int NumberOfIngredients
	{
		get;
		set;
	}

	[XmlIgnore]
	public virtual Cyrotor.Unity.Framework.Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Each element name deserializes into its own prerequisite type, and all of them end up in one
	/// array that Prerequisites returns as is.
	/// </summary>
	[XmlElement(Type = typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
	[XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
	public Cyrotor.Unity.Framework.Prerequisite[] XmlSerializablePrerequisites
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] EffectDescriptors
	{
		get
		{
			// The backing field is passed by ref for the helper to fill from the XML references.
			// The null check means it is resolved again only while the field is still null.
			if (this.effectDescriptors == null)
			{
				Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors);
			}
			return this.effectDescriptors;
		}
	}

	[XmlElement(Type = typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
	{
		get;
		private set;
	}

	public RecipeSlotDefinition()
	{
	}

	/// <summary>
	/// Index positions come from name order and are rebuilt on every call. For example, with
	/// definitions named "SlotA", "SlotB" and "SlotC", index 1 returns "SlotB". Adding a definition
	/// whose name sorts earlier shifts every later index, which changes what a stored Recipe
	/// SlotIndex refers to.
	/// </summary>
	public static RecipeSlotDefinition GetRecipeSlotDefinition(int slotIndex)
	{
		Cyrotor.Unity.Framework.IDatabase<RecipeSlotDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeSlotDefinition>(false);
		Game.AssertNotNull(database);
		List<RecipeSlotDefinition> list = new List<RecipeSlotDefinition>(database.GetValues());
		// The range check runs on the unsorted list, since sorting does not change the count.
		Game.Assert(slotIndex >= 0 && list.Count > slotIndex);
		// The order follows StaticString.CompareTo on the names.
		list.Sort((RecipeSlotDefinition a, RecipeSlotDefinition b) => a.Name.CompareTo(b.Name));
		return list[slotIndex];
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Defaults to an empty array after base post-processing, so resolving the descriptors has
		// a non-null source.
		if (this.XmlSerializableEffectDescriptorReferences == null)
		{
			this.XmlSerializableEffectDescriptorReferences = new Cyrotor.Unity.Simulation.SimulationDescriptorReference[0];
		}
	}
}
