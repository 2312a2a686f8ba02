// Stand-in for the Cyrotor framework: a player option, i.e. a property marked with an option attribute on a registered options service.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Options
{
	public class Option
	{
		private readonly object target;

		private readonly PropertyInfo property;

		public Option(object target, PropertyInfo property, OptionTypeAttribute optionType)
		{
			this.target = target;
			this.property = property;
			this.OptionType = optionType;
		}

		public OptionTypeAttribute OptionType { get; private set; }

		public string PropertyName
		{
			get
			{
				return this.property.Name;
			}
		}

		public object Value
		{
			get
			{
				return (this.target != null && this.property.CanRead) ? this.property.GetValue(this.target, null) : null;
			}
		}

		// The options of the service registered as T; latentOnly keeps those whose attribute is latent.
		public static Option[] GetOptions<T>(bool latentOnly) where T : class
		{
			T service = Services.GetService<T>();
			List<Option> options = new List<Option>();
			foreach (PropertyInfo property in typeof(T).GetProperties())
			{
				OptionTypeAttribute optionType = (OptionTypeAttribute)Attribute.GetCustomAttribute(property, typeof(OptionTypeAttribute), true);
				if (optionType != null && (!latentOnly || optionType.Latent))
				{
					options.Add(new Option(service, property, optionType));
				}
			}

			return options.ToArray();
		}

		public void SetValue(object value)
		{
			if (this.target == null || !this.property.CanWrite || value == null)
			{
				return;
			}

			Type type = this.property.PropertyType;
			object converted = type.IsInstanceOfType(value) ? value : (type.IsEnum ? Enum.Parse(type, value.ToString()) : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture));
			this.property.SetValue(this.target, converted, null);
		}
	}
}
