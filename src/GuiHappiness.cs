/*
 * Wraps an object that is both a SimulationObjectWrapper and an IHappinessProvider, forwarding its
 * happiness tag, value, status, status set, GUID and honor flag, and using the tag for title,
 * description and tooltip class. Instances come only from Create, which binds the provider and
 * subscribes to its status-changed event. The wrapper re-raises that event with itself as sender,
 * and descriptors come from the provider's current happiness status.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public class GuiHappiness : GuiWrapper, IHappinessProvider, IDescriptorEffectProvider, ISimulationObjectPropertyProvider, IGameEntity, ISimulationObjectProvider
{
	protected static readonly StaticString ReadOnlyDefaultClass;

	/// <summary>
	/// Holds the same provider object as happinessProvider, kept under its SimulationObjectWrapper
	/// type for SimulationObject.
	/// </summary>
	private SimulationObjectWrapper simulationObjectWrapper;

	private IHappinessProvider happinessProvider;

	public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

	public override string Title
	{
		get
		{
			return Gui.GetTitle(this.happinessProvider.HappinessTag);
		}
	}

	public override string Description
	{
		get
		{
			return Gui.GetDescription(this.happinessProvider.HappinessTag);
		}
	}

	public string HappinessTag
	{
		get
		{
			return this.happinessProvider.HappinessTag;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return this.HappinessTag;
		}
	}

	public StaticString PropertyName
	{
		get
		{
			return SimulationProperties.Empire.Happiness;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return GuiHappiness.ReadOnlyDefaultClass;
		}
	}

	public SimulationObject SimulationObject
	{
		get
		{
			return this.simulationObjectWrapper.SimulationObject;
		}
	}

	public HappinessStatusSetDefinition CurrentHappinessStatusSet
	{
		get
		{
			return this.happinessProvider.CurrentHappinessStatusSet;
		}
	}

	public HappinessStatusDefinition CurrentHappinessStatus
	{
		get
		{
			return this.happinessProvider.CurrentHappinessStatus;
		}
	}

	public float HappinessValue
	{
		get
		{
			return this.happinessProvider.HappinessValue;
		}
	}

	public GameEntityGUID GUID
	{
		get
		{
			return this.happinessProvider.GUID;
		}
	}

	/// <summary>
	/// Implemented explicitly, so it is reachable only through an IHappinessProvider reference.
	/// </summary>
	bool IHappinessProvider.CanUseHonor
	{
		get
		{
			return this.happinessProvider.CanUseHonor;
		}
	}

	static GuiHappiness()
	{
		GuiHappiness.ReadOnlyDefaultClass = "ClassHappiness";
	}

	/// <summary>
	/// Private so that every instance goes through Create and has a provider bound.
	/// </summary>
	private GuiHappiness(string name) : base(name)
	{
	}

	public static GuiHappiness Create<T>(T provider)
	where T : SimulationObjectWrapper, IHappinessProvider
	{
		// The wrapper is named after the provider, so provider must not be null when Name is read
		// here.
		GuiHappiness guiHappiness = new GuiHappiness(provider.Name);
		guiHappiness.BindProvider<T>(provider);
		return guiHappiness;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.happinessProvider.CurrentHappinessStatus.GetDescriptors();
	}

	private void BindProvider<T>(T provider)
	where T : SimulationObjectWrapper, IHappinessProvider
	{
		this.simulationObjectWrapper = provider;
		this.happinessProvider = provider;
		if (this.happinessProvider != null)
		{
			// The subscription keeps this wrapper reachable from the provider until UnbindProvider
			// removes the handler.
			this.happinessProvider.OnHappinessStatusChanged += new EventHandler<HappinessStatusChangedEventArgs>(this.IHappinessProvider_OnHappinessStatusChanged);
		}
	}

	private void UnbindProvider()
	{
		if (this.happinessProvider != null)
		{
			// The handler is detached while happinessProvider is still set; both references are
			// cleared only afterwards.
			this.happinessProvider.OnHappinessStatusChanged -= new EventHandler<HappinessStatusChangedEventArgs>(this.IHappinessProvider_OnHappinessStatusChanged);
		}
		this.simulationObjectWrapper = null;
		this.happinessProvider = null;
	}

	private void IHappinessProvider_OnHappinessStatusChanged(object sender, HappinessStatusChangedEventArgs e)
	{
		if (this.OnHappinessStatusChanged != null)
		{
			// Listeners receive this wrapper as sender rather than the provider, with the
			// provider's event arguments.
			this.OnHappinessStatusChanged(this, e);
		}
	}
}
