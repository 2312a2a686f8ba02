/*
 * Saves and loads games. SaveGame reports through a success or a failure callback. LoadGame takes
 * the descriptor that RetrieveGameSaveDescriptor returns for a file name.
 */
using Cyrotor.Unity.Framework;

public interface IGameSerializationService : IService
{
	GameSaveDescriptor GameSaveDescriptor { get; set; }

	void SaveGame(string title, string fileName, GameSaveOptions options, System.Action<string> onSaved, System.Action<System.Exception> onFailed);

	void LoadGame(GameSaveDescriptor gameSaveDescriptor);

	GameSaveDescriptor RetrieveGameSaveDescriptor(string fileName);

	int ProcessIncremental(string directoryPath, string fileName);
}
