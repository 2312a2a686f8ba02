/*
 * Tests of the synchronization job that answers the AI's game-state messages, and of the services
 * that job leans on. The first test fills a diplomatic-term sync with each side's costs. Others
 * answer REST requests as JSON or as an HTTP status, ask for an empire during a played game, and
 * pass messages through the AI manager across engine frames. The last test checks the URI
 * service's lookups. Each test first registers what it needs in the shared Services container, so
 * the order inside a test matters: repository, game, then the job or manager. The Databases
 * collection keeps these tests from running in parallel with others that share the loaded
 * definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Xunit;

[Collection("Databases")]
public class AISynchronizationTests
{
	[Fact]
	public void TheJobAnswersADiplomaticTermSyncWithEachSidesCostsAndNotifiesTheSender()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		Game game = new Game();
		MajorEmpire reference = AISynchronizationTests.NewEmpire(repository, game, 0);
		AISynchronizationTests.NewEmpire(repository, game, 1);
		GameService gameService = new GameService();
		gameService.SetGame(game);
		Services.AddService<IGameService>(gameService);
		// The term's definition has a fixed cost of 25 and a custom cost whose formula 3 * 4 gives
		// the 12 asserted below.
		Databases.GetOrCreateDatabase<ForeignAffairsConstructibleElement>().LoadXml(new StringReader("<Datatable><DiplomaticTermDefinition Name=\"SyncTerm\"><DiplomaticCost ResourceName=\"EmpirePoint\" Value=\"25\"/><DiplomaticCustomCost ResourceName=\"EmpireMoney\" Formula=\"3 * 4\"/></DiplomaticTermDefinition></Datatable>"), typeof(DiplomaticTermDefinition));
		Sender sender = new Sender();
		// Only the reference empire's GUID is given; the job fills DiplomaticTerms, and with two
		// empires the other side's index is expected to be 1.
		ContextDataSync.SyncDiplomaticTerm message = new ContextDataSync.SyncDiplomaticTerm { ReferenceGuid = reference.GUID };

		new SynchronizationJob().Execute(new MessageHolder<GameStateSyncMessage>(message, sender));

		var term = message.DiplomaticTerms.Find(snapshot => snapshot.DiplomaticTermName == "SyncTerm");
		Assert.Equal(1, term.OtherEmpireIndex);
		Assert.Equal(25f, term.ReferenceProposesAndProvides.Costs[0].Amount);
		Assert.Equal(12f, term.ReferenceProposesAndProvides.Costs[1].Amount);
		// The 25 and 12 are expected on the side that proposes and provides; when the reference
		// proposes and receives, its first cost is 0.
		Assert.Equal(0f, term.ReferenceProposesAndReceives.Costs[0].Amount);
		Assert.Equal(MessageState.Done, message.State);
		// The job marks the message Done and reports it to its sender exactly once, which the fake
		// Sender records.
		Assert.Same(message, Assert.Single(sender.Processed));
	}

	[Fact]
	public void ARestRequestGetsItsObjectsAsJsonAndARoutingFailureGetsItsStatus()
	{
		Uris uris = new Uris();
		Services.AddService<IUriService>(uris);
		// The job needs both repositories to turn the objects the URI service returns into a JSON
		// content stream.
		SynchronizationJob job = new SynchronizationJob { SafeStreamHolderRepository = new AIStreamHolderController(), JsonRepository = new JsonController() };

		// The fake answers with a dictionary and a string, expected as one JSON array in that
		// order.
		Assert.Equal("[{\"a\":1},\"x\"]", AISynchronizationTests.Request(job, "/a"));
		// Each exception set on the fake becomes a status in the answer: not found gives 404, bad
		// request gives 400, and any other exception gives 500.
		uris.Error = new Cyrotor.AI.Common.Routing.NotFoundException("none");
		Assert.Contains("404", AISynchronizationTests.Request(job, "/b"));
		uris.Error = new Cyrotor.AI.Common.Routing.BadRequestException("bad");
		Assert.Contains("400", AISynchronizationTests.Request(job, "/c"));
		uris.Error = new InvalidOperationException("broken");
		Assert.Contains("500", AISynchronizationTests.Request(job, "/d"));
	}

	[Fact]
	public void TheAIsRequestForAnEmpireOfAGameAnswersItsValuesAndTheEntitiesItPointsAtByGUID()
	{
		string answer = null;
		// The request is made during turn 1 of a two-turn game run by EconomyJobTests, so the real
		// URI service and game answer it.
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 1)
			{
				answer = AISynchronizationTests.Request(new SynchronizationJob { SafeStreamHolderRepository = new AIStreamHolderController(), JsonRepository = new JsonController() }, "/empires/1");
			}
		});

		// The answer is an array with the one empire. Its StockLocation is expected to equal its
		// own GUID, so an entity it points at is written as that entity's GUID.
		Newtonsoft.Json.Linq.JToken empire = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(answer));
		Assert.Equal("Empire#1", (string)empire["Name"]);
		Assert.Equal(1, (int)empire["Index"]);
		Assert.Equal((ulong)empire["GUID"], (ulong)empire["StockLocation"]);
	}

	[Fact]
	public void TheLoadedAIHandsItsSynchronizationToTheGameAndGetsTheEmpiresAndTheirTerms()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		Game game = new Game();
		MajorEmpire reference = AISynchronizationTests.NewEmpire(repository, game, 0);
		AISynchronizationTests.NewEmpire(repository, game, 1);
		Databases.GetOrCreateDatabase<ForeignAffairsConstructibleElement>().LoadXml(new StringReader("<Datatable><DiplomaticTermDefinition Name=\"SyncTerm\"><DiplomaticCost ResourceName=\"EmpirePoint\" Value=\"25\"/></DiplomaticTermDefinition></Datatable>"), typeof(DiplomaticTermDefinition));
		// A single-player session with the fake server is created and registered before the
		// manager is added, so the manager finds it when it binds.
		Session session = new Session(SessionMode.Single, true) { GameServer = new Server() };
		SessionService sessionService = new SessionService();
		sessionService.ChangeSession(SessionChangeAction.Create, session);
		Services.AddService<ISessionService>(sessionService);
		GameService gameService = new GameService();
		Services.AddService<IGameService>(gameService);
		Services.AddService<Cyrotor.Unity.Runtime.IRuntimeService>(new Cyrotor.Unity.Runtime.RuntimeService());
		Services.AddService<IUriService>(new UriService());
		UnityEngine.GameObject gameObject = new UnityEngine.GameObject("Application");
		Services.AddService<IPlayerRepositoryService>(gameObject.AddComponent<PlayerRepository>());
		AIManager manager = gameObject.AddComponent<AIManager>();
		// The first frame runs before any game exists and is expected to bind the manager.
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		loop.RunFrame();
		Assert.True(manager.IsBound);

		// The game is allocated and set only after binding. Both messages are posted before the
		// second frame, which has the manager hand them to the game.
		gameService.AllocateGame(game);
		gameService.SetGame(game);
		SynchronizationTypeByGuidMessage empires = new SynchronizationTypeByGuidMessage { Uri = "/empires", Segments = new[] { "empires" } };
		ContextDataSync.SyncDiplomaticTerm terms = new ContextDataSync.SyncDiplomaticTerm { ReferenceGuid = reference.GUID };
		manager.TestOnly_PostToAI(empires);
		manager.TestOnly_PostToAI(terms);
		loop.RunFrame();

		Assert.Equal(Cyrotor.Unity.AI.AIState.Running, manager.CurrentState);
		// The empires request lists each empire's type and GUID in game order, reference first.
		Assert.Equal(new[] { "MajorEmpire", "MajorEmpire" }, empires.GameEntityType);
		Assert.Equal(new[] { (ulong)reference.GUID, (ulong)game.Empires[1].GUID }, empires.GameEntityGuid);
		var term = terms.DiplomaticTerms.Find(snapshot => snapshot.DiplomaticTermName == "SyncTerm");
		Assert.Equal(1, term.OtherEmpireIndex);
		Assert.Equal(25f, term.ReferenceProposesAndProvides.Costs[0].Amount);
		Assert.Equal(MessageState.Done, terms.State);
		UnityEngine.Object.Destroy(gameObject);
	}

	[Fact]
	public void TheUriServiceFindsTheEmpiresAndRefusesWhatNamesNothing()
	{
		GameService gameService = new GameService();
		Game game = new Game();
		// Only empire 0 exists, so /empires/1 is not found, a non-numeric index is a bad request
		// and an unknown collection is not found.
		AISynchronizationTests.NewEmpire(new GameEntityRepositoryService(), game, 0);
		gameService.SetGame(game);
		Services.AddService<IGameService>(gameService);
		UriService uris = new UriService();

		Assert.Same(game.Empires[0], Assert.Single(uris.GetObjects("/empires/0")));
		Assert.Throws<Cyrotor.AI.Common.Routing.NotFoundException>(() => uris.GetObjects("/empires/1"));
		Assert.Throws<Cyrotor.AI.Common.Routing.BadRequestException>(() => uris.GetObjects("/empires/first"));
		Assert.Throws<Cyrotor.AI.Common.Routing.NotFoundException>(() => uris.GetObjects("/fleets"));
	}

	/// <summary>
	/// Splits the path after its leading slash into segments ("/empires/1" gives "empires" and
	/// "1"), runs the job on a REST message and returns the whole content stream as text. The job
	/// must have set ContentStream before this read.
	/// </summary>
	private static string Request(SynchronizationJob job, string uri)
	{
		RestRequestMessage message = new RestRequestMessage { Segments = uri.Substring(1).Split('/'), Uri = uri };
		job.Execute(new MessageHolder<GameStateSyncMessage>(message, new Sender()));
		return message.ContentStream.ReadToEnd();
	}

	/// <summary>
	/// Makes major empire number index, with a fresh GUID from the repository and the name "Empire"
	/// plus the index. It is added to the game and registered, so the job can find it by GUID.
	/// </summary>
	private static MajorEmpire NewEmpire(GameEntityRepositoryService repository, Game game, int index)
	{
		MajorEmpire empire = new MajorEmpire(repository.GenerateGUID(), "Empire" + index, new MajorFaction { Name = "Faction" }, index);
		empire.Index = index;
		game.AddEmpire(empire);
		repository.Register(empire);
		return empire;
	}

	/// <summary>
	/// URI service fake: throws Error when one is set, otherwise answers any path with the same two
	/// objects.
	/// </summary>
	private class Uris : IUriService
	{
		public Exception Error;

		public IEnumerable<object> GetObjects(string uri)
		{
			// The single-string overload passes the whole path as one segment.
			return this.GetObjects(new[] { uri });
		}

		public IEnumerable<object> GetObjects(string[] segments)
		{
			if (this.Error != null)
			{
				throw this.Error;
			}

			return new object[] { new Dictionary<string, int> { { "a", 1 } }, "x" };
		}
	}

	/// <summary>
	/// Game server fake for the session; its only work is dropping the StateChange handlers on
	/// Dispose.
	/// </summary>
	private class Server : IGameServer
	{
		public event EventHandler<FiniteStateChangeEventArgs> StateChange;

		public void Dispose()
		{
			this.StateChange = null;
		}
	}

	/// <summary>
	/// Records each message the job reports as processed, in order.
	/// </summary>
	private class Sender : IMessageSender
	{
		public readonly List<Message> Processed = new List<Message>();

		public void OnMessageProcessed(Message message)
		{
			this.Processed.Add(message);
		}
	}
}
