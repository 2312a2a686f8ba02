/*
 * Exposes a category and a subcategory, each as a StaticString.
 */
using Cyrotor;

public interface ICategoryProvider
{
	StaticString Category { get; }

	StaticString SubCategory { get; }
}
