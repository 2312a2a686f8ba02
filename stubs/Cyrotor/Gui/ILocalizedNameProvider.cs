// Stand-in for the framework's GUI: anything that has a name to show.
namespace Cyrotor.Unity.Gui
{
	public interface ILocalizedNameProvider
	{
		string LocalizedName
		{
			get;
		}
	}
}
