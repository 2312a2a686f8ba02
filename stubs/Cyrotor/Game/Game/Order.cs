// Stand-in for the framework's empire order: an order that one empire's agencies (departments) process, named by its empire index.
namespace Cyrotor.Unity.Game
{
	using System.IO;

	public abstract class Order : Cyrotor.Unity.Game.Orders.Order
	{
		protected Order()
		{
			this.EmpireIndex = -1;
		}

		protected Order(int empireIndex)
		{
			this.EmpireIndex = empireIndex;
		}

		public int EmpireIndex { get; set; }

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.EmpireIndex);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.EmpireIndex = reader.ReadInt32();
		}
	}
}
