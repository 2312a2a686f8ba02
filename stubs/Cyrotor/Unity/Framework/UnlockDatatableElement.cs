// Stand-in for the Cyrotor framework: base of the definitions that a technology can unlock.
namespace Cyrotor.Unity.Framework
{
	public abstract class UnlockDatatableElement : DatatableElement
	{
	}
}
