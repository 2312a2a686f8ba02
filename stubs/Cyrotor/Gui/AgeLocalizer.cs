// Stand-in for the framework's GUI localizer: looks a key up through the hook it is given, else returns the key.
using System;

public class AgeLocalizer
{
	private static AgeLocalizer instance;

	public static AgeLocalizer Instance
	{
		get
		{
			if (AgeLocalizer.instance == null)
			{
				AgeLocalizer.instance = new AgeLocalizer();
			}

			return AgeLocalizer.instance;
		}
	}

	public Func<string, string> Lookup { get; set; }

	public string LocalizeString(string key, object context = null)
	{
		if (key == null)
		{
			return string.Empty;
		}

		string text = (this.Lookup != null) ? this.Lookup(key) : null;
		return text ?? key;
	}
}
