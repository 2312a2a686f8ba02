// Stand-in for the framework's base order: a serializable command, dispatched by type.
namespace Cyrotor.Unity.Game.Orders
{
	using System;
	using System.IO;

	public abstract class Order
	{
		public static Cyrotor.Diagnostics.Flags LogFlags = Cyrotor.Diagnostics.Flags.Order;

		[Flags]
		public enum Control
		{
			None = 0,
			Client = 1,
			Server = 2,
			GameClient = Client,
			GameServer = Server,
			ClientRead = 4,
			ServerRead = 8,
			Share = Client | Server,
			Both = Share,
			Any = Share,
			All = Client | Server | ClientRead | ServerRead,
			Always = All,
			GameClientToModel = 16,
			Check = 32,
			Context = 64,
			Deserialization = 128,
			Disabled = 256,
			Disallowed = 512,
			Feedback = 1024,
			Game = 2048,
			NoLog = 4096,
			Option = 8192,
			Optional = 16384,
			Registration = 32768,
			SetByServer = 65536,
			Replicable = 131072,
			ClientRequested = 262144,
			ClientAuthorized = 524288,
			ServerRequested = 1048576,
			Timed = 2097152,
			Ungroupable = 4194304,
			PostInitialization = 8388608,
			ServerAuthorized = 16777216
		}

		public virtual bool NotifyQuests
		{
			get
			{
				return true;
			}
		}

		public abstract StaticString Path { get; }

		public ulong Serial { get; set; }

		public ulong TicketNumber { get; set; }

		public virtual void Pack(BinaryWriter writer)
		{
			writer.Write(this.Serial);
			writer.Write(this.TicketNumber);
		}

		public virtual void Unpack(BinaryReader reader)
		{
			this.Serial = reader.ReadUInt64();
			this.TicketNumber = reader.ReadUInt64();
		}

		public override string ToString()
		{
			return string.Format("{0}#{1}", this.GetType().Name, this.Serial);
		}

		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
		public class FlowAttribute : Attribute
		{
			public FlowAttribute(Order.Control control)
			{
				this.Control = control;
			}

			public Order.Control Control { get; private set; }

			public bool IsOptional { get; set; }
		}
	}
}
