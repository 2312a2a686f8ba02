// Stand-in for the framework's simulation object owner: holds one SimulationObject and forwards to it.
namespace Cyrotor.Unity.Simulation
{
	using System;
	using Cyrotor.Path;
	using Cyrotor.Serialization;

	public class SimulationObjectWrapper : ISerializable, IDisposable
	{
		public SimulationObjectWrapper()
		{
		}

		public SimulationObjectWrapper(StaticString name)
		{
			this.SimulationObject = new SimulationObject(name);
		}

		public SimulationObjectWrapper(string name) : this(new StaticString(name))
		{
		}

		public SimulationObjectWrapper(StaticString name, ModifierForwardType modifierForwardType) : this(name)
		{
			this.ModifierForwardType = modifierForwardType;
		}

		protected bool disposed;

		public delegate void PropertiesRefreshedEventHandler(object sender);

		public event PropertiesRefreshedEventHandler Refreshed;

		public ModifierForwardType ModifierForwardType { get; private set; }

		public StaticString Name
		{
			get
			{
				return (this.SimulationObject != null) ? this.SimulationObject.Name : StaticString.Empty;
			}
		}

		public SimulationObject SimulationObject { get; protected set; }

		public static implicit operator SimulationObject(SimulationObjectWrapper wrapper)
		{
			return (wrapper != null) ? wrapper.SimulationObject : null;
		}

		public virtual void AddChild(SimulationObjectWrapper child)
		{
			if (this.SimulationObject != null && child != null)
			{
				this.SimulationObject.AddChild(child.SimulationObject);
			}
		}

		public void AddChild(SimulationObject child)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.AddChild(child);
			}
		}

		public virtual void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.AddDescriptor(descriptor, silent);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void FillDescriptorListFromType(StaticString descriptorType, ref System.Collections.Generic.List<SimulationDescriptor> descriptorList)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.FillDescriptorListFromType(descriptorType, ref descriptorList);
			}
		}

		/// <summary>
		/// Adds the names of the descriptors of that type to the list (made when null).
		/// </summary>
		public void FillDescriptorNameListFromType(StaticString descriptorType, ref System.Collections.Generic.List<StaticString> descriptorNames)
		{
			if (descriptorNames == null)
			{
				descriptorNames = new System.Collections.Generic.List<StaticString>();
			}

			System.Collections.Generic.List<SimulationDescriptor> descriptors = null;
			this.FillDescriptorListFromType(descriptorType, ref descriptors);
			if (descriptors != null)
			{
				foreach (SimulationDescriptor descriptor in descriptors)
				{
					descriptorNames.Add(descriptor.Name);
				}
			}
		}

		public SimulationDescriptor GetDescriptorFromType(StaticString descriptorType)
		{
			return (this.SimulationObject != null) ? this.SimulationObject.GetDescriptorFromType(descriptorType) : null;
		}

		public StaticString GetDescriptorNameFromType(StaticString descriptorType)
		{
			return (this.SimulationObject != null) ? this.SimulationObject.GetDescriptorNameFromType(descriptorType) : StaticString.Empty;
		}

		public float GetPropertyBaseValue(StaticString propertyName)
		{
			return (this.SimulationObject != null) ? this.SimulationObject.GetPropertyBaseValue(propertyName) : 0f;
		}

		public float GetPropertyValue(StaticString propertyName)
		{
			return (this.SimulationObject != null) ? this.SimulationObject.GetPropertyValue(propertyName) : 0f;
		}

		public SimulationDescriptor[] GetSimulationDescriptors()
		{
			return (this.SimulationObject != null) ? this.SimulationObject.GetSimulationDescriptors() : new SimulationDescriptor[0];
		}

		public Tags GetTags()
		{
			return (this.SimulationObject != null) ? this.SimulationObject.Tags : new Tags();
		}

		public bool HasProperty(StaticString propertyName)
		{
			return this.SimulationObject != null && this.SimulationObject.HasProperty(propertyName);
		}

		public virtual void PostDeserialization()
		{
		}

		public virtual void Refresh(bool silent = false)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.Refresh();
			}

			this.OnRefreshed();
			if (!silent && this.Refreshed != null)
			{
				this.Refreshed(this);
			}
		}

		public virtual void RemoveChild(SimulationObjectWrapper child)
		{
			if (this.SimulationObject != null && child != null)
			{
				this.SimulationObject.RemoveChild(child.SimulationObject);
			}
		}

		public void RemoveChild(SimulationObject child)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.RemoveChild(child);
			}
		}

		public virtual void RemoveDescriptor(SimulationDescriptor descriptor)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.RemoveDescriptor(descriptor);
			}
		}

		public virtual void RemoveDescriptorByName(StaticString descriptorName)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.RemoveDescriptorByName(descriptorName);
			}
		}

		public virtual void RemoveDescriptorByType(StaticString descriptorType)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.RemoveDescriptorsByType(descriptorType);
			}
		}

		public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.SimulationObject = serializer.SerializeElement<SimulationObject>("SimulationObject", this.SimulationObject);
		}

		public virtual void SetPropertyBaseValue(StaticString propertyName, float value)
		{
			if (this.SimulationObject != null)
			{
				this.SimulationObject.SetPropertyBaseValue(propertyName, value);
			}
		}

		/// <summary>
		/// Replaces the descriptor of the same type with the given one.
		/// </summary>
		public virtual void SwapDescriptor(SimulationDescriptor descriptor)
		{
			if (this.SimulationObject == null || descriptor == null)
			{
				return;
			}

			this.SimulationObject.RemoveDescriptorsByType(descriptor.Type);
			this.SimulationObject.AddDescriptor(descriptor);
		}

		public override string ToString()
		{
			return (this.SimulationObject != null) ? this.SimulationObject.ToString() : base.ToString();
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && this.SimulationObject != null)
			{
				this.SimulationObject.Dispose();
			}

			this.disposed = true;
		}

		protected virtual void OnRefreshed()
		{
		}
	}
}
