// Stand-in for the framework's audio (AgeAudio): posts nothing; keeps the last music and event names.
namespace AgeAudio
{
	public static class AgeAudioInterface
	{
		public static Cyrotor.StaticString LastEventName { get; private set; }

		public static Cyrotor.StaticString CurrentMusic { get; private set; }

		public static int CurrentMusicLayer { get; private set; }

		public static void PostEvent(Cyrotor.StaticString eventName)
		{
			AgeAudioInterface.LastEventName = eventName;
		}

		public static void PlayMusic(int layer, Cyrotor.StaticString musicName)
		{
			AgeAudioInterface.CurrentMusicLayer = layer;
			AgeAudioInterface.CurrentMusic = musicName;
		}
	}
}
