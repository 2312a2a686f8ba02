// Stand-in for Corale.Colore, the keyboard-lighting SDK: Chroma, the SDK's entry to the lighting devices (one keyboard that keeps its key colours).
namespace Corale.Colore.Core
{
	public sealed class Chroma
	{
		private static readonly Chroma instance = new Chroma();

		private Chroma()
		{
			this.Keyboard = new Keyboard();
		}

		public static Chroma Instance
		{
			get
			{
				return Chroma.instance;
			}
		}

		// The stand-in's device is always there.
		public static bool SdkAvailable
		{
			get
			{
				return true;
			}
		}

		public Keyboard Keyboard { get; private set; }
	}
}
