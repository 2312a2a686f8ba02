/*
 * Holds the widgets of one advanced-settings group. RealMaxHeight scales MaxHeight by the current
 * upscale factor, so 500 at a factor of 1.5 gives 750.
 */
namespace Cyrotor.Gui
{
	using Cyrotor.Unity.Gui;

	public class AdvancedSettingsGroupItem : GuiBehaviour
	{
		public AgePrimitiveLabel Title;

		public AgePrimitiveImage Banner;

		public AgeTransform SettingsScrollView;

		public AgeTransform SettingsTable;

		public float MaxHeight = 500f;

		public float RealMaxHeight
		{
			get
			{
				return this.MaxHeight * AgeUtils.CurrentUpscaleFactor();
			}
		}
	}
}
