using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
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
		Databases.GetOrCreateDatabase<ForeignAffairsConstructibleElement>().LoadXml(new StringReader("<Datatable><DiplomaticTermDefinition Name=\"SyncTerm\"><DiplomaticCost ResourceName=\"EmpirePoint\" Value=\"25\"/><DiplomaticCustomCost ResourceName=\"EmpireMoney\" Formula=\"3 * 4\"/></DiplomaticTermDefinition></Datatable>"), typeof(DiplomaticTermDefinition));
		Sender sender = new Sender();
		ContextDataSync.SyncDiplomaticTerm message = new ContextDataSync.SyncDiplomaticTerm { ReferenceGuid = reference.GUID };

		new SynchronizationJob().Execute(new MessageHolder<GameStateSyncMessage>(message, sender));

		var term = message.DiplomaticTerms.Find(snapshot => snapshot.DiplomaticTermName == "SyncTerm");
		Assert.Equal(1, term.OtherEmpireIndex);
		Assert.Equal(25f, term.ReferenceProposesAndProvides.Costs[0].Amount);
		Assert.Equal(12f, term.ReferenceProposesAndProvides.Costs[1].Amount);
		Assert.Equal(0f, term.ReferenceProposesAndReceives.Costs[0].Amount);
		Assert.Equal(MessageState.Done, message.State);
		Assert.Same(message, Assert.Single(sender.Processed));
	}

	[Fact]
	public void ARestRequestGetsItsObjectsAsJsonAndARoutingFailureGetsItsStatus()
	{
		Uris uris = new Uris();
		Services.AddService<IUriService>(uris);
		SynchronizationJob job = new SynchronizationJob { SafeStreamHolderRepository = new AIStreamHolderController(), JsonRepository = new JsonController() };

		Assert.Equal("[{\"a\":1},\"x\"]", AISynchronizationTests.Request(job, "/a"));
		uris.Error = new Cyrotor.AI.Common.Routing.NotFoundException("none");
		Assert.Contains("404", AISynchronizationTests.Request(job, "/b"));
		uris.Error = new Cyrotor.AI.Common.Routing.BadRequestException("bad");
		Assert.Contains("400", AISynchronizationTests.Request(job, "/c"));
		uris.Error = new InvalidOperationException("broken");
		Assert.Contains("500", AISynchronizationTests.Request(job, "/d"));
	}

	private static string Request(SynchronizationJob job, string uri)
	{
		RestRequestMessage message = new RestRequestMessage { Segments = new[] { uri.Substring(1) }, Uri = uri };
		job.Execute(new MessageHolder<GameStateSyncMessage>(message, new Sender()));
		return message.ContentStream.ReadToEnd();
	}

	private static MajorEmpire NewEmpire(GameEntityRepositoryService repository, Game game, int index)
	{
		MajorEmpire empire = new MajorEmpire(repository.GenerateGUID(), "Empire" + index, new MajorFaction { Name = "Faction" }, index);
		empire.Index = index;
		game.AddEmpire(empire);
		repository.Register(empire);
		return empire;
	}

	private class Uris : IUriService
	{
		public Exception Error;

		public IEnumerable<object> GetObjects(string uri)
		{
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

	private class Sender : IMessageSender
	{
		public readonly List<Message> Processed = new List<Message>();

		public void OnMessageProcessed(Message message)
		{
			this.Processed.Add(message);
		}
	}
}
