/*
 * Holds one recipe slot: its definition, its index and the recipe placed in it. Saving stores the
 * definition as a database reference and the recipe as a nested element. SerializeAttributes
 * writes nothing, so Index is not saved and must be set again by whoever owns the slot. Dispose
 * drops the definition and disposes the held recipe.
 */
using System;

public class RecipeSlot : Cyrotor.Serialization.ISerializable, IDisposable
{
	private bool disposed;

	public RecipeSlotDefinition RecipeSlotDefinition
	{
		get;
		private set;
	}

	public Recipe Recipe
	{
		get;
		set;
	}

	public int Index
	{
		get;
		set;
	}

	public RecipeSlot()
	{
	}

	public RecipeSlot(RecipeSlotDefinition definition, int index)
	{
		Game.AssertNotNull(definition);
		this.RecipeSlotDefinition = definition;
		this.Index = index;
	}

	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		Cyrotor.Unity.Framework.IDatabase<RecipeSlotDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<RecipeSlotDefinition>(false);
		// The wrapper writes the definition by reference and, on read, looks it up again in the
		// RecipeSlotDefinition database. The result is cast back to a definition.
		this.RecipeSlotDefinition = (RecipeSlotDefinition)serializer.SerializeElement<Cyrotor.Serialization.DatabaseElementSerializer<RecipeSlotDefinition>>("RecipeSlotDefinitionReference", new Cyrotor.Serialization.DatabaseElementSerializer<RecipeSlotDefinition>(this.RecipeSlotDefinition, database));
		// The recipe may be null when the slot is empty. On read, a non-null recipe is rebuilt
		// through Recipe's own serialization.
		this.Recipe = serializer.SerializeElement<Recipe>("Recipe", this.Recipe);
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				// The definition reference is dropped. The recipe is disposed but stays assigned
				// to Recipe.
				this.RecipeSlotDefinition = null;
				if (this.Recipe != null)
				{
					this.Recipe.Dispose();
				}
				this.disposed = true;
			}
		}
	}
}
