// Stand-in for the Cyrotor framework: the localization service (key -> text in the current culture).
using System.Globalization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Localization
{
	public interface ILocalizationService : IService
	{
		CultureInfo CultureInfo { get; }

		string Localize(string key);

		bool TryLocalize(string key, out string text);
	}
}
