// Stand-in for the framework's order processor binding: order type -> "<Name>Preprocessor"/"<Name>Processor" methods.
namespace Cyrotor.Unity.Game.Orders
{
	using System;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class OrderProcessorAttribute : Attribute
	{
		public OrderProcessorAttribute(Type orderType, string name)
		{
			this.OrderType = orderType;
			this.Name = name;
		}

		public string Name { get; private set; }

		public Type OrderType { get; private set; }
	}
}
