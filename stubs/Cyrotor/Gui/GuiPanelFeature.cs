// Stand-in for the framework's tooltip: one panel of a tooltip window, bound to the content, target and context it shows.
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiPanelFeature : GuiBehaviour, IPropertyFilterProvider
{
	protected float minimumHeight;

	protected string content;

	protected object target;

	protected object context;

	protected List<GuiPanelFeature.SubPanelFeatureInfo> subPanelFeaturesParams = new List<GuiPanelFeature.SubPanelFeatureInfo>();

	private bool initialized;

	public string Content
	{
		get
		{
			return this.content;
		}
	}

	public object Target
	{
		get
		{
			return this.target;
		}
	}

	public object Context
	{
		get
		{
			return this.context;
		}
	}

	public GuiTooltipDescription TooltipDescription { get; set; }

	protected Cyrotor.Unity.Framework.IDatabase<GuiTooltipDescription> tooltipDescriptionsDatabase
	{
		get
		{
			return Cyrotor.Unity.Framework.Databases.GetDatabase<GuiTooltipDescription>(false);
		}
	}

	public string PrefabPath { get; set; }

	public bool IsInCompactMode { get; set; }

	public bool DoNotHandleCompactMode { get; set; }

	public bool ShowImage { get; set; }

	public StaticString[] PropertyFilters { get; set; }

	public StaticString[] PathTagFilters { get; set; }

	public bool CanUseHonor { get; set; }

	public virtual bool IsSeparator
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsSpacing
	{
		get
		{
			return false;
		}
	}

	public void Bind(string content, object target)
	{
		this.Bind(content, target, null);
	}

	public virtual void Bind(string content, object target, object context)
	{
		if (!this.initialized)
		{
			this.initialized = true;
			this.Initialize();
		}

		this.content = content;
		this.target = target;
		this.context = context;
		this.subPanelFeaturesParams.Clear();
	}

	public virtual void Unbind()
	{
		this.content = null;
		this.target = null;
		this.context = null;
		this.subPanelFeaturesParams.Clear();
	}

	public IEnumerable<GuiPanelFeature.SubPanelFeatureInfo> GetSubPanelFeaturesParams()
	{
		return this.subPanelFeaturesParams;
	}

	protected virtual void Initialize()
	{
	}

	protected virtual void FailAndHide(string format, params object[] args)
	{
		this.AgeTransform.Visible = false;
	}

	public struct SubPanelFeatureInfo
	{
		public SubPanelFeatureInfo(GuiTooltipDescription tooltipDescription, string content, object target, object context)
		{
			this.TooltipDescription = tooltipDescription;
			this.Content = content;
			this.Target = target;
			this.Context = context;
		}

		public GuiTooltipDescription TooltipDescription { get; private set; }

		public string Content { get; private set; }

		public object Target { get; private set; }

		public object Context { get; private set; }
	}
}
