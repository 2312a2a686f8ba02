// Stand-in for the Cyrotor framework: texts by key, read from localization files; an absent key reads as itself.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Cyrotor.Unity.Localization
{
	public class LocalizationService : ILocalizationService
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public LocalizationService()
			: this(CultureInfo.InvariantCulture)
		{
		}

		public LocalizationService(CultureInfo cultureInfo)
		{
			this.CultureInfo = cultureInfo;
		}

		public CultureInfo CultureInfo { get; set; }

		public int Count
		{
			get { return this.texts.Count; }
		}

		public void Add(string key, string text)
		{
			this.texts[key] = text;
		}

		public string Localize(string key)
		{
			string text;
			return this.TryLocalize(key, out text) ? text : key;
		}

		public string Localize(string key, string defaultText, params object[] args)
		{
			string text;
			if (!this.TryLocalize(key, out text))
			{
				text = defaultText;
			}

			return (args != null && args.Length > 0 && text != null) ? string.Format(text, args) : text;
		}

		public bool TryLocalize(string key, out string text)
		{
			if (key == null)
			{
				text = null;
				return false;
			}

			return this.texts.TryGetValue(key, out text);
		}

		/// <summary>
		/// Reads a localization file: &lt;LocalizationPair Name="%Key"&gt;Text&lt;/LocalizationPair&gt; elements under the root.
		/// </summary>
		public int Load(TextReader reader)
		{
			XmlDocument document = new XmlDocument();
			document.Load(reader);
			int count = 0;
			foreach (XmlNode node in document.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null || !element.HasAttribute("Name"))
				{
					continue;
				}

				this.texts[element.GetAttribute("Name")] = element.InnerText;
				count++;
			}

			return count;
		}

		public int LoadFile(string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				return this.Load(reader);
			}
		}
	}
}
