// Stand-in for the framework's order dispatch: the named preprocessor and processor of one order type on one owner.
namespace Cyrotor.Unity.Game.Orders
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	public class OrderProcessorInfo
	{
		private const BindingFlags MethodBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		public OrderProcessorInfo(object owner, Type orderType, string name)
		{
			this.Owner = owner;
			this.OrderType = orderType;
			this.Name = name;
			this.PreprocessorMethod = OrderProcessorInfo.FindMethod(owner.GetType(), name + "Preprocessor", orderType);
			this.ProcessorMethod = OrderProcessorInfo.FindMethod(owner.GetType(), name + "Processor", orderType);
		}

		public string Name { get; private set; }

		public Type OrderType { get; private set; }

		public object Owner { get; private set; }

		public MethodInfo PreprocessorMethod { get; private set; }

		public MethodInfo ProcessorMethod { get; private set; }

		public static Dictionary<Type, OrderProcessorInfo> Collect(object owner)
		{
			Dictionary<Type, OrderProcessorInfo> infos = new Dictionary<Type, OrderProcessorInfo>();
			if (owner == null)
			{
				return infos;
			}

			foreach (OrderProcessorAttribute attribute in owner.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true))
			{
				if (attribute.OrderType != null && !infos.ContainsKey(attribute.OrderType))
				{
					infos.Add(attribute.OrderType, new OrderProcessorInfo(owner, attribute.OrderType, attribute.Name));
				}
			}

			return infos;
		}

		/// <summary>
		/// Runs the preprocessor; an order type without one passes.
		/// </summary>
		public bool Preprocess(Order order)
		{
			if (this.PreprocessorMethod == null)
			{
				return true;
			}

			object result = this.PreprocessorMethod.Invoke(this.Owner, new object[] { order });
			return !(result is bool) || (bool)result;
		}

		/// <summary>
		/// Runs the processor; a processor that returns nothing has finished when this is enumerated.
		/// </summary>
		public IEnumerator Process(Order order)
		{
			if (this.ProcessorMethod == null)
			{
				yield break;
			}

			object result = this.ProcessorMethod.Invoke(this.Owner, new object[] { order });
			IEnumerator enumerator = result as IEnumerator;
			if (enumerator != null)
			{
				while (enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		private static MethodInfo FindMethod(Type ownerType, string methodName, Type orderType)
		{
			for (Type type = ownerType; type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(OrderProcessorInfo.MethodBindingFlags | BindingFlags.DeclaredOnly))
				{
					if (method.Name != methodName)
					{
						continue;
					}

					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(orderType))
					{
						return method;
					}
				}
			}

			return null;
		}
	}
}
