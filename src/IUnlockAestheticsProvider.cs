/*
 * Exposes a category icon and category and subcategory colours for an unlock.
 */
using UnityEngine;

public interface IUnlockAestheticsProvider
{
	Texture2D CategoryIcon { get; }

	Color CategoryColor { get; }

	Color SubCategoryColor { get; }
}
