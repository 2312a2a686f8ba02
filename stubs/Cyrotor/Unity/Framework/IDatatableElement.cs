// Stand-in for the Cyrotor framework: an element of a database, known by its name.
namespace Cyrotor.Unity.Framework
{
	public interface IDatatableElement
	{
		StaticString Name { get; }
	}
}
