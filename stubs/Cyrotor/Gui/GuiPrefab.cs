// Stand-in for the engine's prefab instantiation: the widget fields a window's prefab would fill get blank widgets.
namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using UnityEngine;

	public static class GuiPrefab
	{
		private const int MaximumDepth = 6;

		private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Gives each empty serialized field of a component type (and of GameObject) a blank object
		/// under the component's own object, then fills those in turn. Windows are left to the GUI
		/// service and fields hidden from the inspector to the code that sets them.
		/// </summary>
		public static void Fill(Component component)
		{
			GuiPrefab.Fill(component, new List<Type>());
			// A panel's field of the type of another of the window's panels is that panel: the prefab holds it once.
			Dictionary<Type, Component> panels = new Dictionary<Type, Component>();
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Component panel = field.GetValue(component) as Component;
				if (panel != null && panel.GetType().Assembly == component.GetType().Assembly)
				{
					panels[field.FieldType] = panels.ContainsKey(field.FieldType) ? null : panel;
				}
			}

			foreach (Component panel in panels.Values)
			{
				foreach (FieldInfo field in (panel != null) ? panel.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public) : new FieldInfo[0])
				{
					Component sibling;
					if (panels.TryGetValue(field.FieldType, out sibling) && sibling != null && sibling != panel)
					{
						field.SetValue(panel, sibling);
					}
				}
			}
		}

		private static void Fill(Component component, List<Type> path)
		{
			if (path.Count >= GuiPrefab.MaximumDepth)
			{
				return;
			}

			path.Add(component.GetType());
			for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(GuiPrefab.FieldFlags))
				{
					if (!GuiPrefab.IsPrefabField(field) || field.GetValue(component) != null)
					{
						continue;
					}

					Type fieldType = field.FieldType;
					if (fieldType == typeof(string))
					{
						// The engine reads an unset serialized text as empty, never as null.
						field.SetValue(component, string.Empty);
						continue;
					}

					if (fieldType.IsClass && fieldType.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && (fieldType.IsArray ? !typeof(Component).IsAssignableFrom(fieldType.GetElementType()) : fieldType.GetConstructor(Type.EmptyTypes) != null))
					{
						// The engine reads an unset serialized class as a blank one and an unset data array as empty, never as null.
						field.SetValue(component, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
						continue;
					}

					if (fieldType.IsArray && typeof(Component).IsAssignableFrom(fieldType.GetElementType()))
					{
						// A widget array holds a few blank widgets (one a quadrant, a slot...), the count no code relies on.
						// A game's widget type that others of the game derive stands for them: the array holds one of each.
						Type elementType = fieldType.GetElementType();
						bool blankWidgets = !elementType.IsAbstract && !typeof(GuiWindow).IsAssignableFrom(elementType) && elementType != typeof(Transform) && !path.Contains(elementType);
						List<Type> widgetTypes = (elementType.Assembly == typeof(GuiPrefab).Assembly) ? new List<Type>() : new List<Type>(Array.FindAll(elementType.Assembly.GetTypes(), derived => derived.IsSubclassOf(elementType) && !derived.IsAbstract));
						Array widgets = Array.CreateInstance(elementType, blankWidgets ? ((widgetTypes.Count > 0) ? widgetTypes.Count : 4) : 0);
						for (int index = 0; index < widgets.Length; index++)
						{
							GameObject widgetObject = GuiPrefab.CreateWidgetObject(field.Name, component);
							Type widgetType = (widgetTypes.Count > 0) ? widgetTypes[index] : elementType;
							Component arrayWidget = (elementType == typeof(AgeTransform)) ? widgetObject.GetComponent<AgeTransform>() : widgetObject.AddComponent(widgetType);
							widgets.SetValue(arrayWidget, index);
							if (arrayWidget is MonoBehaviour)
							{
								GuiPrefab.Fill(arrayWidget, path);
							}
						}

						field.SetValue(component, widgets);
						continue;
					}

					if (fieldType == typeof(GameObject) && field.Name.EndsWith("Prefab", StringComparison.Ordinal))
					{
						field.SetValue(component, GuiPrefab.CreatePrefab(field.Name.Substring(0, field.Name.Length - "Prefab".Length), field.DeclaringType, path, component.GetType(), component.name).gameObject);
						continue;
					}

					if (fieldType == typeof(GameObject))
					{
						GameObject blank = new GameObject(field.Name);
						blank.transform.parent = component.transform;
						field.SetValue(component, blank);
						continue;
					}

					if (!typeof(Component).IsAssignableFrom(fieldType) || fieldType.IsAbstract || typeof(GuiWindow).IsAssignableFrom(fieldType) || path.Contains(fieldType))
					{
						continue;
					}

					// A table's model ("XModel") is its item prefab too.
					string suffix = field.Name.EndsWith("Model", StringComparison.Ordinal) ? "Model" : "Prefab";
					if (fieldType == typeof(Transform) && field.Name.EndsWith(suffix, StringComparison.Ordinal))
					{
						field.SetValue(component, GuiPrefab.CreatePrefab(field.Name.Substring(0, field.Name.Length - suffix.Length), field.DeclaringType, path, component.GetType(), component.name));
						continue;
					}

					GameObject gameObject = GuiPrefab.CreateWidgetObject(field.Name, component);
					// A modifier set field is the widget's own set, with its items.
					Component widget = (fieldType == typeof(Transform)) ? gameObject.transform : ((fieldType == typeof(AgeTransform)) ? gameObject.GetComponent<AgeTransform>() : (fieldType == typeof(AgeModifierSet)) ? gameObject.GetComponent<AgeModifierSet>() : gameObject.AddComponent(GuiPrefab.PanelOf(fieldType, field.DeclaringType, component.GetType())));
					field.SetValue(component, widget);
					if (widget is AgePrimitiveCurve)
					{
						// A prefab's curve is drawn between its two ends.
						((AgePrimitiveCurve)widget).AddPoint(new AgePrimitiveCurve.CurvePoint());
						((AgePrimitiveCurve)widget).AddPoint(new AgePrimitiveCurve.CurvePoint());
					}

					foreach (Type readType in GuiPrefab.ComponentTypesReadFrom(field, field.MetadataToken, (path.Count > 1) ? path[path.Count - 2] : null))
					{
						if (!Array.Exists(gameObject.GetComponents<Component>(), held => readType.IsInstanceOfType(held)))
						{
							Component read = gameObject.AddComponent(readType);
							if (readType.Assembly == type.Assembly && read is MonoBehaviour)
							{
								GuiPrefab.Fill(read, path);
								GuiPrefab.FillLayers(read, type);
							}
						}
					}

					if (widget is MonoBehaviour)
					{
						GuiPrefab.Fill(widget, path);
						GuiPrefab.FillLayers(widget, type);
					}
				}

				// A widget property bound to the prefab's child of its name gets that child.
				foreach (PropertyInfo property in type.GetProperties(GuiPrefab.FieldFlags))
				{
					Type propertyType = property.PropertyType;
					bool widgetProperty = property.IsDefined(typeof(GuiBoundAttribute), true) || (type.Assembly == typeof(GuiPrefab).Assembly && property.GetSetMethod() != null);
					if (!widgetProperty || !property.CanWrite || property.GetIndexParameters().Length > 0 || !typeof(Component).IsAssignableFrom(propertyType) || propertyType.IsAbstract || property.GetValue(component) != null)
					{
						continue;
					}

					GameObject gameObject = GuiPrefab.CreateWidgetObject(property.Name, component);
					Component widget = (propertyType == typeof(AgeTransform)) ? gameObject.GetComponent<AgeTransform>() : gameObject.AddComponent(propertyType);
					property.SetValue(component, widget);
					// Read through the getter, by the class that declares it or by the component's own ("Property.GetComponent<T>()").
					foreach (Type readType in GuiPrefab.ComponentTypesReadFrom(property, property.GetGetMethod(true).MetadataToken, component.GetType()))
					{
						if (!Array.Exists(gameObject.GetComponents<Component>(), held => readType.IsInstanceOfType(held)))
						{
							gameObject.AddComponent(readType);
						}
					}
					if (widget is MonoBehaviour && !path.Contains(propertyType))
					{
						GuiPrefab.Fill(widget, path);
					}
				}
			}

			path.RemoveAt(path.Count - 1);
		}

		/// <summary>
		/// Wakes a component once its prefab holds its widgets, as the engine does.
		/// </summary>
		public static void Awake(Component component)
		{
			MethodInfo awake = component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (awake != null)
			{
				awake.Invoke(component, null);
			}
		}

		// In a kind of the field's owner (PlanetLabelsWindow_SystemManagement, PlanetPopulationEnumeratorRadial),
		// an item is the item of that kind (PlanetLabel_SystemManagement, PlanetPopulationMarkerRadial) when there is one.
		private static Type KindOf(Type itemType, Type owner, Type kind)
		{
			int index = kind.Name.IndexOf(owner.Name, StringComparison.Ordinal);
			// Or the owner and its kind end alike, and the item's name starts as the owner's does
			// (VisibleEntityLabelsWindow and ProbeLabelsWindow: VisibleEntityLabel and ProbeLabel).
			int common = 0;
			while (common < owner.Name.Length && common < kind.Name.Length && owner.Name[owner.Name.Length - 1 - common] == kind.Name[kind.Name.Length - 1 - common])
			{
				common++;
			}

			string ownerStart = owner.Name.Substring(0, owner.Name.Length - common);
			if (itemType == null || kind == owner || (index < 0 && (common == 0 || !itemType.Name.StartsWith(ownerStart, StringComparison.Ordinal))))
			{
				return itemType;
			}

			Type kindType = owner.Assembly.GetType((index >= 0) ? kind.Name.Substring(0, index) + itemType.Name + kind.Name.Substring(index + owner.Name.Length) : kind.Name.Substring(0, kind.Name.Length - common) + itemType.Name.Substring(ownerStart.Length));
			return (kindType != null && itemType.IsAssignableFrom(kindType)) ? kindType : itemType;
		}

		// In a kind of the field's owner, a game's panel that others derive is the one named with the word the kind adds to the owner's
		// name (GroundBattleSetupNotificationWindow's GroundBattleContenderBasePanel is GroundBattleContenderSetupPanel).
		private static Type PanelOf(Type fieldType, Type owner, Type kind)
		{
			int start = 0;
			while (start < owner.Name.Length && start < kind.Name.Length && owner.Name[start] == kind.Name[start])
			{
				start++;
			}

			string word = (kind.Name.Length > owner.Name.Length && kind.Name.EndsWith(owner.Name.Substring(start), StringComparison.Ordinal)) ? kind.Name.Substring(start, kind.Name.Length - owner.Name.Length) : null;
			Type panelType = (word == null || !typeof(GuiPanel).IsAssignableFrom(fieldType)) ? null : Array.Find(fieldType.Assembly.GetTypes(), derived => derived.IsSubclassOf(fieldType) && !derived.IsAbstract && derived.Name.Contains(word));
			return panelType ?? fieldType;
		}

		// An item prefab (a field named after its item, "XPrefab") holds its item, the component named X
		// or XItem when there is one, else the game's components and the drawn widgets its owner's code reads from items;
		// it stays out of the scene, its copies go in.
		private static Transform CreatePrefab(string itemName, Type owner, List<Type> path, Type kind, string ownerName)
		{
			Assembly assembly = owner.Assembly;
			GameObject gameObject = new GameObject(itemName);
			gameObject.AddComponent<AgeTransform>();
			gameObject.AddComponent<AgeTooltip>();
			gameObject.AddComponent<AgeModifierSet>();
			// A type named X that is no component (a game entity such as Curiosity) is not the item.
			Type namedType = assembly.GetType(itemName);
			Type itemType = GuiPrefab.KindOf((namedType != null && typeof(Component).IsAssignableFrom(namedType)) ? namedType : assembly.GetType(itemName + "Item"), owner, kind);
			if (itemType != null && typeof(MonoBehaviour).IsAssignableFrom(itemType) && !itemType.IsAbstract && !path.Contains(itemType))
			{
				Component item = gameObject.AddComponent(itemType);
				GuiPrefab.Fill(item, path);
				GuiPrefab.Awake(item);
			}
			else if (itemType != null && itemType.IsAbstract)
			{
				// An abstract item is the kind of it that its owner's code reads from the copies.
				foreach (Type readType in GuiPrefab.ItemTypesReadBy(owner))
				{
					if (itemType.IsAssignableFrom(readType) && !readType.IsAbstract && !path.Contains(readType) && !Array.Exists(gameObject.GetComponents<Component>(), held => readType.IsInstanceOfType(held)))
					{
						Component item = gameObject.AddComponent(readType);
						GuiPrefab.Fill(item, path);
						GuiPrefab.Awake(item);
					}
				}
			}
			else if (itemType == null)
			{
				// An item with no code of its own is an icon, a toggle where its name says so.
				gameObject.AddComponent<AgePrimitiveImage>();
				if (itemName.EndsWith("Toggle", StringComparison.Ordinal))
				{
					gameObject.AddComponent<AgeControlToggle>();
				}
				foreach (Type readType in GuiPrefab.ItemTypesReadBy(owner))
				{
					// Or the kind of it that the owner's object is named for (a GroundBattlePlayCardAccordionSlider holds GroundBattlePlayCards).
					Type itemKind = Array.Find(assembly.GetTypes(), derived => derived.IsSubclassOf(readType) && !derived.IsAbstract && ownerName == derived.Name + owner.Name) ?? GuiPrefab.KindOf(readType, owner, kind);
					if (!path.Contains(readType) && !itemKind.IsAbstract && !Array.Exists(gameObject.GetComponents<Component>(), held => readType.IsInstanceOfType(held)))
					{
						Component item = gameObject.AddComponent(itemKind);
						GuiPrefab.Fill(item, path);
						GuiPrefab.Awake(item);
					}
				}
			}

			// A panel's prefab is kept hidden: its owner shows each copy it places.
			if (gameObject.GetComponent<GuiPanel>() != null)
			{
				gameObject.GetComponent<AgeTransform>().Visible = false;
			}

			return gameObject.transform;
		}

		// Every widget object of a prefab holds its layout transform, tooltip and modifier set.
		private static GameObject CreateWidgetObject(string name, Component owner)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.transform.parent = owner.transform;
			gameObject.AddComponent<AgeTransform>();
			gameObject.AddComponent<AgeTooltip>();
			// The prefab's animations: the game's code sets the values of its first items by index.
			gameObject.AddComponent<AgeModifierSet>().ModifierItems = new AgeModifierItem[] { new AgeModifierItem(), new AgeModifierItem(), new AgeModifierItem(), new AgeModifierItem() };
			// The game's zoom controller and observers its screens look up on their widgets.
			foreach (string typeName in new string[] { "GuiValueController", "GuiValueObserverMultiplier", "GuiValueObserverBlender" })
			{
				Type type = owner.GetType().Assembly.GetType(typeName);
				if (type != null)
				{
					gameObject.AddComponent(type);
				}
			}

			return gameObject;
		}

		// The components the owner's code, or that of the widget holding the owner ("Widget.Field.GetComponent<T>()"), reads from
		// the field's widget ("Field.GetComponent<T>()", "Field.GetComponentInChildren<T>()"): the prefab's widget holds them.
		// A property's widget is read through its getter's call.
		private static IEnumerable<Type> ComponentTypesReadFrom(MemberInfo field, int token, Type holder)
		{
			// An iterator's or a lambda's code stands in a class nested in the owner.
			List<MethodInfo> methods = new List<MethodInfo>();
			foreach (Type reader in (holder != null) ? new Type[] { field.DeclaringType, holder } : new Type[] { field.DeclaringType })
			{
				methods.AddRange(reader.GetMethods(GuiPrefab.FieldFlags));
				foreach (Type nested in reader.GetNestedTypes(BindingFlags.NonPublic))
				{
					methods.AddRange(nested.GetMethods(GuiPrefab.FieldFlags));
				}
			}

			foreach (MethodInfo method in methods)
			{
				MethodBody body = method.GetMethodBody();
				byte[] code = (body != null) ? body.GetILAsByteArray() : new byte[0];
				for (int index = 0; index + 10 <= code.Length; index++)
				{
					// ldfld <field> (or call <getter>) followed by callvirt <method>.
					if ((code[index] != 0x7B && code[index] != 0x28 && code[index] != 0x6F) || BitConverter.ToInt32(code, index + 1) != token || code[index + 5] != 0x6F)
					{
						continue;
					}

					// The framework's widget accessors ("Field.AgeControl") look up their component too.
					MethodInfo called = (MethodInfo)field.Module.ResolveMethod(BitConverter.ToInt32(code, index + 6));
					// Through the widget's object ("Field.gameObject.GetComponent<T>()").
					if (called.Name == "get_gameObject" && index + 15 <= code.Length && code[index + 10] == 0x6F)
					{
						called = (MethodInfo)field.Module.ResolveMethod(BitConverter.ToInt32(code, index + 11));
					}
					Type readType = ((called.Name == "GetComponent" || called.Name == "GetComponentInChildren") && called.IsGenericMethod) ? called.GetGenericArguments()[0] : ((called.IsSpecialName && called.Name.StartsWith("get_", StringComparison.Ordinal) && called.DeclaringType.Assembly == typeof(GuiPrefab).Assembly) ? called.ReturnType : null);
					if (readType != null && typeof(Component).IsAssignableFrom(readType) && !readType.IsAbstract)
					{
						yield return readType;
					}
				}
			}
		}

		// The game's own components and drawn widgets (AgePrimitive) the owner's code looks up ("GetComponent<T>()", "GetComponentsInChildren<T>()") or makes ("InstantiateChild<T>()").
		private static IEnumerable<Type> ItemTypesReadBy(Type owner)
		{
			List<Type> readTypes = new List<Type>();
			// An iterator's or a lambda's code stands in a class nested in the owner.
			List<MethodBase> methods = new List<MethodBase>(owner.GetMethods(GuiPrefab.FieldFlags));
			foreach (Type nested in owner.GetNestedTypes(BindingFlags.NonPublic))
			{
				methods.AddRange(nested.GetMethods(GuiPrefab.FieldFlags));
			}

			for (int methodIndex = 0; methodIndex < methods.Count; methodIndex++)
			{
				MethodBody body = methods[methodIndex].GetMethodBody();
				byte[] code = (body != null) ? body.GetILAsByteArray() : new byte[0];
				for (int index = 0; index + 5 <= code.Length; index++)
				{
					// call or callvirt <generic method instance>, or call <method> (a shared refresher given the item first).
					if ((code[index] != 0x28 && code[index] != 0x6F) || (code[index + 4] != 0x2B && (code[index] != 0x28 || code[index + 4] != 0x06)))
					{
						continue;
					}

					MethodBase called;
					try
					{
						called = owner.Module.ResolveMethod(BitConverter.ToInt32(code, index + 1));
					}
					catch (ArgumentException)
					{
						continue;
					}

					if (code[index + 4] == 0x06)
					{
						ParameterInfo[] parameters = called.GetParameters();
						if (called.IsStatic && parameters.Length > 0 && parameters[0].ParameterType == typeof(AgeTransform) && !methods.Contains(called))
						{
							methods.Add(called);
						}

						continue;
					}

					Type readType = (called.Name == "GetComponent" || called.Name == "GetComponentsInChildren" || called.Name == "InstantiateChild") ? called.GetGenericArguments()[0] : null;
					if (readType != null && (readType.Assembly == owner.Assembly || typeof(AgePrimitive).IsAssignableFrom(readType)) && typeof(MonoBehaviour).IsAssignableFrom(readType) && !typeof(GuiWindow).IsAssignableFrom(readType) && !readTypes.Contains(readType))
					{
						readTypes.Add(readType);
					}
				}
			}

			return readTypes;
		}

		// A widget's list of layer names that its owner declares as a table of that name (else the
		// game's table of that name) holds those layers, and each of its value lists one blank value a layer.
		private static void FillLayers(Component widget, Type owner)
		{
			foreach (FieldInfo names in widget.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type table = (names.FieldType != typeof(List<string>)) ? null : (owner.GetNestedType(names.Name) ?? Array.Find(owner.Assembly.GetTypes(), nested => nested.IsNested && nested.Name == names.Name));
				if (table == null || names.FieldType != typeof(List<string>))
				{
					continue;
				}

				List<string> layers = new List<string>();
				foreach (FieldInfo layer in table.GetFields(BindingFlags.Static | BindingFlags.Public))
				{
					layers.Add(layer.GetValue(null).ToString());
				}

				names.SetValue(widget, layers);
				foreach (FieldInfo values in widget.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					if (values.FieldType == typeof(List<float>))
					{
						values.SetValue(widget, new List<float>(new float[layers.Count]));
					}
				}
			}
		}

		private static bool IsPrefabField(FieldInfo field)
		{
			if (field.IsDefined(typeof(HideInInspectorAttribute), true) || field.IsDefined(typeof(NonSerializedAttribute), true))
			{
				return false;
			}

			return field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute), true);
		}
	}
}
