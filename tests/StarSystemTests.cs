/*
 * Builds a small simulation by hand: a class descriptor, an entity repository registered as a
 * service, an empire with only a DepartmentOfTheInterior, and one registered star system. A rename
 * order then goes through the empire's preprocess and process steps, and the test checks the new
 * name and that the system's listener was told exactly once.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Xunit;

[Collection("Databases")]
public class StarSystemTests
{
	[Fact]
	public void ARenameStarSystemOrderDispatchedToTheEmpireRenamesTheSystemAndTellsItsListeners()
	{
		Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(new SimulationDescriptor("ClassStarSystem", "Class"));
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		Empire empire = new Empire(repository.GenerateGUID(), "Empire0", null, 0);
		empire.AddAgency(new DepartmentOfTheInterior(empire));
		StarSystemNode system = new StarSystemNode(repository.GenerateGUID(), new NodePosition(0), new UnityEngine.Vector3(0f, 0f, 0f), 1f, "Sol", null, null);
		repository.Register(system);
		int renames = 0;
		system.OnNameChanged += sender => renames++;
		OrderRenameStarSystem order = new OrderRenameStarSystem(0, system, "Nova");
		Assert.True(empire.PreprocessOrder(order));
		IEnumerator process = empire.ProcessOrder(order);
		// The processing is an enumerator; draining it runs all its steps before the checks.
		while (process.MoveNext())
		{
		}
		Assert.Equal(new StaticString("Nova"), system.Name);
		Assert.Equal(1, renames);
	}
}
