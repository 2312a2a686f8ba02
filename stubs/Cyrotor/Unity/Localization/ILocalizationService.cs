// Stand-in for the Cyrotor framework: the localization service (key -> text in the current culture).
using System.Globalization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Localization
{
	public interface ILocalizationService : IService
	{
		CultureInfo CultureInfo { get; }

		string Localize(string key);

		string Localize(string key, string defaultText, params object[] args);

		bool TryLocalize(string key, out string text);
	}
}
