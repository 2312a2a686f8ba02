/*
 * Order that replaces one recipe with a new layout. It keeps the GUID of the recipe to update, the
 * blueprint's slot index and the resource names of its ingredients, in ingredient order. Pack
 * writes new GUID, old GUID, slot index and resource count, then each name as a character count
 * followed by its characters. Unpack reads them in that order.
 */
#region Using Directives

using System.IO;
using System.Collections.Generic;

using Cyrotor;

#endregion

public class OrderUpdateRecipe : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderUpdateRecipe";

    public OrderUpdateRecipe(int empireIndex, GameEntityGUID recipeToUpdateGUID, Recipe blueprint)
        : base(empireIndex)
    {
        // The new recipe GUID starts at Zero; the public setter can fill it later.
        this.RecipeGUID = GameEntityGUID.Zero;
        this.OldRecipeGUID = recipeToUpdateGUID;
        this.Resources = new List<StaticString>();
        this.SlotIndex = blueprint.SlotIndex;

        foreach (RecipeIngredientDefinition recipeIngredientDefinition in blueprint.Ingredients)
        {
            this.Resources.Add(recipeIngredientDefinition.Resource.Name);
        }
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateRecipe.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Client)]
    public List<StaticString> Resources { get; private set; }

    [Flow(Order.Control.All)]
    public GameEntityGUID RecipeGUID { get; set; }

    [Flow(Order.Control.All)]
    public GameEntityGUID OldRecipeGUID { get; set; }
    
    [Flow(Order.Control.Client)]
    public int SlotIndex { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.RecipeGUID);
        writer.Write((ulong)this.OldRecipeGUID);
        writer.Write(this.SlotIndex);
        writer.Write(this.Resources.Count);
        foreach (StaticString recipeResource in this.Resources)
        {
            // Each name is framed by its own character count instead of BinaryWriter's string
            // prefix, so Unpack must use ReadChars with that count: a 4-character name is written
            // as the int 4 followed by those 4 characters.
            writer.Write(recipeResource.ToString().Length);
            writer.Write(recipeResource.ToString().ToCharArray());
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.RecipeGUID = (GameEntityGUID)reader.ReadUInt64();
        this.OldRecipeGUID = (GameEntityGUID)reader.ReadUInt64();
        this.SlotIndex = reader.ReadInt32();

        int resourceCount = reader.ReadInt32();
        // A fresh list replaces any previous resources.
        this.Resources = new List<StaticString>();

        for (int i = 0; i < resourceCount; i++)
        {
            int count = reader.ReadInt32();
            string stringValue = new string(reader.ReadChars(count));
            StaticString value = (StaticString)stringValue;
            this.Resources.Add(value);
        }
    }
}
