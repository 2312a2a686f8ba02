// Stand-in for the AI module's loader service (registered by the game's AI manager).
namespace Cyrotor.Unity.AI
{
	using Cyrotor.Unity.Framework;

	public interface IAILoaderService : IService
	{
		bool IsAICurrentlyReloading { get; }

		void UnloadCurrentAI();
	}
}
