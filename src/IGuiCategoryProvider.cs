/// <summary>
/// Supplies category, title and subcategory strings, plus two flags for showing the subcategory.
/// </summary>
public interface IGuiCategoryProvider
{
	string Category
	{
		get;
	}

	string CategoryTitle
	{
		get;
	}

	string SubCategory
	{
		get;
	}

	bool DisplaySubCategoryString
	{
		get;
	}

	bool UseSubCategoryGuiElement
	{
		get;
	}
}
