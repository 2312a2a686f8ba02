/*
 * Visual that follows the cursor while a coordination request label is dragged. OnDragStarted
 * copies images and text from the label, fades the visual and its meta modifiers to half alpha,
 * and subscribes to layer changes. OnDragUpdated keeps it at the cursor. OnDragCancelled shows the
 * label again and unsubscribes. CoordinationRequestLabel must be set before the drag starts.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class CoordinationRequestDraggedItem : GuiBehaviour, IDraggedItem
{
	public AgePrimitiveImage SenderEmpireImage;

	public AgePrimitiveImage SenderBackgroundImage;

	public AgePrimitiveImage RequestTypeImage;

	public AgePrimitiveLabel MessageLabel;

	private ILayerService layerService;

	private LabelMetaModifier[] metaModifiers;

	private float draggingAlpha = 0.5f;

	private float previousAlpha = 1f;

	public CoordinationRequestLabel CoordinationRequestLabel { get; set; }

	/// <summary>
	/// The setter moves the LayerDescriptorChanged handler from the old service to the new one, so
	/// assigning null unsubscribes.
	/// </summary>
	private ILayerService LayerService
	{
		get
		{
			return layerService;
		}
		set
		{
			if (layerService != null)
			{
				layerService.LayerDescriptorChanged -= LayerService_LayerDescriptorChanged;
			}
			layerService = value;
			if (layerService != null)
			{
				layerService.LayerDescriptorChanged += LayerService_LayerDescriptorChanged;
			}
		}
	}

	public void OnDragStarted()
	{
		Gui.AssertNotNull(CoordinationRequestLabel);
		LayerService = global::Cyrotor.Unity.Framework.Services.GetService<ILayerService>();
		SenderEmpireImage.Image = CoordinationRequestLabel.SenderEmpireImage.Image;
		SenderBackgroundImage.Image = CoordinationRequestLabel.SenderBackgroundImage.Image;
		SenderBackgroundImage.TintColor = CoordinationRequestLabel.SenderBackgroundImage.TintColor;
		RequestTypeImage.Image = CoordinationRequestLabel.RequestTypeImage.Image;
		MessageLabel.Text = CoordinationRequestLabel.TextField.Label.Text;
		base.AgeTransform.Alpha = draggingAlpha;
		ChangeMetaModifiersAlpha(draggingAlpha);
		// Modifiers start at the label's current layer; later layer changes are followed through
		// the event handler.
		for (int i = 0; i < metaModifiers.Length; i++)
		{
			metaModifiers[i].AnimateToLayer(CoordinationRequestLabel.CurrentLayerDescriptor);
		}
	}

	public void OnDragCancelled()
	{
		if (CoordinationRequestLabel.CanShowRequestLabel())
		{
			CoordinationRequestLabel.Show(fast: true);
		}
		// With the label cleared, the layer handler also stops animating.
		CoordinationRequestLabel = null;
		LayerService = null;
		ChangeMetaModifiersAlpha(previousAlpha);
	}

	public void OnDragUpdated()
	{
		// Centred horizontally on the cursor and offset vertically by the label anchor's height.
		base.AgeTransform.X = AgeManager.Instance.Cursor.x - CoordinationRequestLabel.BottomAnchor.Width / 2f;
		base.AgeTransform.Y = AgeManager.Instance.Cursor.y + CoordinationRequestLabel.BottomAnchor.Height;
	}

	protected override void Awake()
	{
		base.Awake();
		metaModifiers = GetComponentsInChildren<LabelMetaModifier>();
	}

	/// <summary>
	/// Only entries with a target alpha above 0 change, so hidden parts stay hidden.
	/// </summary>
	private void ChangeMetaModifiersAlpha(float alpha)
	{
		for (int i = 0; i < metaModifiers.Length; i++)
		{
			LabelMetaModifier labelMetaModifier = metaModifiers[i];
			for (int j = 0; j < labelMetaModifier.TargetAlphas.Count; j++)
			{
				if (labelMetaModifier.TargetAlphas[j] > 0f)
				{
					labelMetaModifier.TargetAlphas[j] = alpha;
				}
			}
		}
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		if (CoordinationRequestLabel != null)
		{
			for (int i = 0; i < metaModifiers.Length; i++)
			{
				metaModifiers[i].AnimateToLayer(e.TargetLayerDescriptor);
			}
		}
	}
}
