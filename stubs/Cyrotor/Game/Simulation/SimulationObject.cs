// Stand-in for the framework's simulation object: base property values, descriptors and children; Refresh recomputes values = base + modifiers (its own, and its ancestors' that a path forwards to it).
namespace Cyrotor.Unity.Simulation
{
	using System;
	using System.Collections.Generic;

	public class SimulationObject : IDisposable, Cyrotor.Serialization.ISerializable
	{
		private readonly List<SimulationObject> children = new List<SimulationObject>();

		private readonly List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();

		private readonly Dictionary<StaticString, SimulationProperty> properties = new Dictionary<StaticString, SimulationProperty>();

		private readonly Tags tags = new Tags();

		// For the serializer, which reads the name.
		private SimulationObject()
		{
		}

		public SimulationObject(StaticString name)
		{
			this.Name = name;
		}

		public SimulationObject(string name) : this(new StaticString(name))
		{
		}

		public IList<SimulationObject> Children
		{
			get
			{
				return this.children;
			}
		}

		public IList<SimulationDescriptor> Descriptors
		{
			get
			{
				return this.descriptors;
			}
		}

		public StaticString Name { get; private set; }

		public SimulationObject Parent { get; private set; }

		public SimulationPropertyCollection Properties
		{
			get
			{
				SimulationProperty[] result = new SimulationProperty[this.properties.Count];
				this.properties.Values.CopyTo(result, 0);
				return new SimulationPropertyCollection(result);
			}
		}

		public Tags Tags
		{
			get
			{
				return this.tags;
			}
		}

		public void AddChild(SimulationObject child)
		{
			if (child == null || child == this || this.children.Contains(child))
			{
				return;
			}

			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child);
			}

			this.children.Add(child);
			child.Parent = this;
		}

		public void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
		{
			if (descriptor == null || this.descriptors.Contains(descriptor))
			{
				return;
			}

			this.descriptors.Add(descriptor);
			if (!StaticString.IsNullOrEmpty(descriptor.Name))
			{
				this.tags.AddTag(descriptor.Name);
			}

			foreach (SimulationPropertyDescriptor propertyDescriptor in descriptor.SimulationPropertyDescriptors ?? new SimulationPropertyDescriptor[0])
			{
				if (propertyDescriptor != null && !this.properties.ContainsKey(propertyDescriptor.Name))
				{
					this.properties.Add(propertyDescriptor.Name, new SimulationProperty(propertyDescriptor));
				}
			}

			if (!silent)
			{
				this.Refresh();
			}
		}

		public bool ContainsProperty(StaticString propertyName)
		{
			return this.HasProperty(propertyName);
		}

		public void Copy(SimulationObject other)
		{
			if (other == null)
			{
				return;
			}

			foreach (SimulationDescriptor descriptor in other.descriptors)
			{
				this.AddDescriptor(descriptor, true);
			}

			foreach (SimulationProperty property in other.properties.Values)
			{
				this.SetPropertyBaseValue(property.Name, property.BaseValue);
			}

			this.Refresh();
		}

		public void CopySealedPropertiesValues(SimulationObject other)
		{
			if (other == null)
			{
				return;
			}

			foreach (SimulationProperty property in other.properties.Values)
			{
				if (property.PropertyDescriptor != null && property.PropertyDescriptor.IsSealed)
				{
					this.SetPropertyBaseValue(property.Name, property.Value);
				}
			}
		}

		public void Dispose()
		{
			if (this.Parent != null)
			{
				this.Parent.RemoveChild(this);
			}

			foreach (SimulationObject child in this.children.ToArray())
			{
				this.RemoveChild(child);
			}

			this.descriptors.Clear();
			this.properties.Clear();
		}

		/// <summary>
		/// A copy of the descriptors and property base values, without children.
		/// </summary>
		public SimulationObject DuplicateFlat(StaticString name)
		{
			SimulationObject duplicate = new SimulationObject(name);
			duplicate.Copy(this);
			return duplicate;
		}

		public void FillDescriptorListFromType(StaticString descriptorType, ref List<SimulationDescriptor> descriptorList)
		{
			if (descriptorList == null)
			{
				descriptorList = new List<SimulationDescriptor>();
			}

			foreach (SimulationDescriptor descriptor in this.descriptors)
			{
				if (descriptor.Type == descriptorType)
				{
					descriptorList.Add(descriptor);
				}
			}
		}

		public SimulationDescriptor GetDescriptorByName(StaticString descriptorName)
		{
			return this.descriptors.Find(descriptor => descriptor.Name == descriptorName);
		}

		public SimulationDescriptor GetDescriptorFromType(StaticString descriptorType)
		{
			return this.descriptors.Find(descriptor => descriptor.Type == descriptorType);
		}

		public StaticString GetDescriptorNameFromType(StaticString descriptorType)
		{
			SimulationDescriptor descriptor = this.GetDescriptorFromType(descriptorType);
			return (descriptor != null) ? descriptor.Name : StaticString.Empty;
		}

		public SimulationProperty GetProperty(StaticString propertyName)
		{
			SimulationProperty property;
			return (object)propertyName != null && this.properties.TryGetValue(propertyName, out property) ? property : null;
		}

		public float GetPropertyBaseValue(StaticString propertyName)
		{
			SimulationProperty property = this.GetProperty(propertyName);
			return (property != null) ? property.BaseValue : 0f;
		}

		public float GetPropertyValue(StaticString propertyName)
		{
			SimulationProperty property = this.GetProperty(propertyName);
			return (property != null) ? property.Value : 0f;
		}

		public SimulationDescriptor[] GetSimulationDescriptors()
		{
			return this.descriptors.ToArray();
		}

		public bool HasProperty(StaticString propertyName)
		{
			return (object)propertyName != null && this.properties.ContainsKey(propertyName);
		}

		public bool HasTag(string tag)
		{
			return this.tags.Contains(tag);
		}

		/// <summary>
		/// Recomputes the children, then every property here: base value (plus the children's values for a Sum property),
		/// then the descriptors' modifiers in order.
		/// </summary>
		public void Refresh()
		{
			foreach (SimulationObject child in this.children)
			{
				child.Refresh();
			}

			foreach (SimulationProperty property in this.properties.Values)
			{
				property.Value = property.BaseValue;
				SimulationPropertyComposition composition = (property.PropertyDescriptor != null) ? property.PropertyDescriptor.Composition : SimulationPropertyComposition.None;
				if (composition == SimulationPropertyComposition.Sum)
				{
					foreach (SimulationObject child in this.children)
					{
						property.Value += child.GetPropertyValue(property.Name);
					}
				}
				else if (composition != SimulationPropertyComposition.None)
				{
					// Among the children that have the property; the base value when none has it.
					int count = 0;
					float total = 0f;
					foreach (SimulationObject child in this.children)
					{
						if (child.HasProperty(property.Name))
						{
							float value = child.GetPropertyValue(property.Name);
							total = (count == 0) ? value : (composition == SimulationPropertyComposition.Minimum) ? Math.Min(total, value) : (composition == SimulationPropertyComposition.Maximum) ? Math.Max(total, value) : total + value;
							count++;
						}
					}
					if (count > 0)
					{
						property.Value = (composition == SimulationPropertyComposition.Average) ? total / count : total;
					}
				}
			}

			// A modifier with a path is forwarded: it applies to the descendants of its holder that the path reaches.
			for (SimulationObject holder = this; holder != null; holder = holder.Parent)
			{
				foreach (SimulationDescriptor descriptor in holder.descriptors)
				{
					foreach (SimulationModifierDescriptor modifier in descriptor.SimulationModifierDescriptors ?? new SimulationModifierDescriptor[0])
					{
						if (modifier == null || StaticString.IsNullOrEmpty(modifier.TargetPropertyName) || (modifier.Path == null) != (holder == this) || (modifier.Path != null && !modifier.Path.IsForwardedTo(holder, this)))
						{
							continue;
						}

						SimulationProperty property = this.GetProperty(modifier.TargetPropertyName);
						if (property == null)
						{
							property = new SimulationProperty(modifier.TargetPropertyName, 0f);
							this.properties.Add(modifier.TargetPropertyName, property);
						}

						property.Value = modifier.Apply(property.Value, this);
					}
				}
			}

			foreach (SimulationProperty property in this.properties.Values)
			{
				if (property.PropertyDescriptor != null)
				{
					property.Value = Math.Max(property.PropertyDescriptor.MinValue, Math.Min(property.PropertyDescriptor.MaxValue, property.Value));
				}
			}

		}

		public void RemoveAllDescriptors()
		{
			foreach (SimulationDescriptor descriptor in this.descriptors.ToArray())
			{
				this.RemoveDescriptor(descriptor);
			}
		}

		public void RemoveChild(SimulationObject child)
		{
			if (child != null && this.children.Remove(child))
			{
				child.Parent = null;
			}
		}

		public void RemoveDescriptor(SimulationDescriptor descriptor)
		{
			if (descriptor != null && this.descriptors.Remove(descriptor))
			{
				if (!StaticString.IsNullOrEmpty(descriptor.Name) && this.GetDescriptorByName(descriptor.Name) == null)
				{
					this.tags.RemoveTag(descriptor.Name);
				}

				this.Refresh();
			}
		}

		public void RemoveDescriptorByName(StaticString descriptorName)
		{
			this.RemoveDescriptor(this.GetDescriptorByName(descriptorName));
		}

		public void RemoveDescriptorsByType(StaticString descriptorType)
		{
			foreach (SimulationDescriptor descriptor in this.descriptors.ToArray())
			{
				if (descriptor.Type == descriptorType)
				{
					this.RemoveDescriptor(descriptor);
				}
			}
		}

		public void Rename(StaticString name)
		{
			this.Name = name;
		}

		public void SetPropertyBaseValue(StaticString propertyName, float value)
		{
			SimulationProperty property = this.GetProperty(propertyName);
			if (property == null)
			{
				property = new SimulationProperty(propertyName, value);
				this.properties.Add(propertyName, property);
				return;
			}

			property.Value += value - property.BaseValue;
			property.BaseValue = value;
		}

		public override string ToString()
		{
			return (string)this.Name;
		}

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		}

		// Its descriptors by name and its properties' base values; the children are written by the entities that own them.
		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			List<StaticString> descriptorNames = new List<StaticString>();
			Dictionary<StaticString, float> baseValues = new Dictionary<StaticString, float>();
			if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Write)
			{
				foreach (SimulationDescriptor descriptor in this.descriptors)
				{
					descriptorNames.Add(descriptor.Name);
				}

				foreach (SimulationProperty property in this.properties.Values)
				{
					baseValues[property.Name] = property.BaseValue;
				}
			}

			descriptorNames = serializer.SerializeElement<StaticString>("Descriptors", descriptorNames, "Descriptor");
			baseValues = serializer.SerializeElement<StaticString, float>("BaseValues", baseValues);
			if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
			{
				Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
				foreach (StaticString descriptorName in descriptorNames ?? new List<StaticString>())
				{
					SimulationDescriptor descriptor;
					if (database != null && this.GetDescriptorByName(descriptorName) == null && database.TryGetValue(descriptorName, out descriptor))
					{
						this.AddDescriptor(descriptor, true);
					}
				}

				foreach (KeyValuePair<StaticString, float> pair in baseValues ?? new Dictionary<StaticString, float>())
				{
					this.SetPropertyBaseValue(pair.Key, pair.Value);
				}

				this.Refresh();
			}
		}
	}
}
