using Cyrotor.Unity.Gui;

/// <summary>
/// A notification window showing the notification's title, description and icon; the windows
/// derived from it add their own content beside the description.
/// </summary>
public class SimpleDescriptionNotificationWindow : NotificationWindow
{
	[GuiBoundAttribute]
	protected AgeTransform DescriptionGroup { get; set; }

	protected override void Refresh()
	{
		base.Refresh();
		if (this.GuiNotification == null)
		{
			return;
		}

		this.NotificationTitle.Text = this.GuiNotification.GetTitle();
		this.NotificationDescription.Text = this.GuiNotification.GetDescription();
		this.NotificationIcon.Image = this.GuiNotification.GetIcon(Gui.ImageSize.Small);
	}
}
