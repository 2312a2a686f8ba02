/*
 * Lets tests see the orders the game would send without a server behind it.
 * BindServerPlayerController makes the recorder, a PlayerControllerRepository on a new GameObject,
 * and a server PlayerController bound to the recorder. It then registers that repository as the
 * IPlayerControllerRepositoryService so that later service lookups find it.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

// A game interface that keeps the orders posted through it instead of sending them to a server.
public class RecordingGameInterface : GameInterface
{
	public RecordingGameInterface() : base(null)
	{
		this.Orders = new List<Order>();
	}

	public List<Order> Orders { get; private set; }

	// The server's player controller, bound to a new recording interface.
	public static RecordingGameInterface BindServerPlayerController()
	{
		RecordingGameInterface recorder = new RecordingGameInterface();
		PlayerControllerRepository repository = new UnityEngine.GameObject("RecordingGameInterface").AddComponent<PlayerControllerRepository>();
		PlayerController server = new PlayerController(PlayerControllerRepository.ServerId, null);
		server.Bind(recorder);
		// The repository's private playerControllers dictionary is reached by reflection so the
		// server controller can be stored under its Id. If that field is renamed, GetField returns
		// null and this line throws.
		Dictionary<string, PlayerController> controllers = (Dictionary<string, PlayerController>)typeof(PlayerControllerRepository).GetField("playerControllers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(repository);
		controllers[server.Id] = server;
		Cyrotor.Unity.Framework.Services.AddService<IPlayerControllerRepositoryService>(repository);
		return recorder;
	}

	public override void SendMessageToServer(ref Message message)
	{
		// Any other kind of message is dropped, so Orders holds only posted orders, in the order
		// they were sent.
		GameClientPostOrderMessage postOrderMessage = message as GameClientPostOrderMessage;
		if (postOrderMessage != null)
		{
			this.Orders.Add(postOrderMessage.Order);
		}
	}
}
