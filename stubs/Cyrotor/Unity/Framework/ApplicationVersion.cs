// Stand-in for the Cyrotor framework: the version of the application and who it is for.
using System.Globalization;

namespace Cyrotor.Unity.Framework
{
	public class ApplicationVersion
	{
		public ApplicationVersion(int major, int minor, int revision, AccessibilityLevel accessibility)
		{
			this.Major = major;
			this.Minor = minor;
			this.Revision = revision;
			this.Accessibility = accessibility;
			this.Label = string.Empty;
		}

		public int Major { get; private set; }

		public int Minor { get; private set; }

		public int Revision { get; private set; }

		public int Build { get; set; }

		public int Serial { get; set; }

		public string Label { get; set; }

		public AccessibilityLevel Accessibility { get; set; }

		/// <summary>
		/// {0} major, {1} minor, {2} revision, {3} build, {4} serial, {5} label.
		/// </summary>
		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, format, this.Major, this.Minor, this.Revision, this.Build, this.Serial, this.Label).Trim();
		}

		public override string ToString()
		{
			return this.ToString("{0}.{1}.{2}");
		}
	}
}
