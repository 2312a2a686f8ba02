// Stand-in for the framework's GUI: marks a widget property that is bound to the child object of the same name.
using System;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class GuiBoundAttribute : Attribute
{
	// Sets each marked property to the component of its type found on the owner's child object named after the property.
	public static void BindAllProperties(MonoBehaviour owner)
	{
		if (owner == null)
		{
			return;
		}

		Component[] components = owner.GetComponentsInChildren<Component>(true);
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type type = owner.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (PropertyInfo property in type.GetProperties(flags | BindingFlags.DeclaredOnly))
			{
				if (!property.IsDefined(typeof(GuiBoundAttribute), true) || !property.CanWrite)
				{
					continue;
				}

				foreach (Component component in components)
				{
					if (component != null && component.gameObject.name == property.Name && property.PropertyType.IsInstanceOfType(component))
					{
						property.SetValue(owner, component, null);
						break;
					}
				}
			}
		}
	}
}
