// Stand-in for the GUI's property filtering: what a tooltip panel or an inspected empire hides from effect lists.
using Cyrotor;

public interface IPropertyFilterProvider
{
	StaticString[] PropertyFilters { get; }

	StaticString[] PathTagFilters { get; }

	bool CanUseHonor { get; }
}
