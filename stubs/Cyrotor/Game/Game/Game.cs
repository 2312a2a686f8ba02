// Stand-in for the framework's game: the empires, the turn, the game clock and the Game.X assertion and log helpers.
namespace Cyrotor.Unity.Game
{
	using System;

	public class Game : IDisposable
	{
		public Game()
		{
			this.Empires = new Empire[0];
			Game.current = this;
		}

		private static Game current;

		// The game clock runs with the engine's time.
		public static double Time
		{
			get { return UnityEngine.Time.time; }
		}

		public Empire[] Empires { get; protected set; }

		public int EmpiresCount
		{
			get
			{
				return this.Empires.Length;
			}
		}

		public bool HasBeenInitialized { get; protected internal set; }

		public int Turn { get; set; }

		public static Game GetGame()
		{
			return Game.current;
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Game.LogError("Assertion failed.");
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Game.LogError("Assertion failed: " + Game.Format(format, args));
			}
		}

		public static void AssertNotNull(object value)
		{
			if (value == null)
			{
				Game.LogError("Assertion failed: value is null.");
			}
		}

		public static void AssertNotNull<T>(T value)
		{
			if (value == null)
			{
				Game.LogError("Assertion failed: {0} is null.", typeof(T).Name);
			}
		}

		public static void AssertNotNull(object value, string format, params object[] args)
		{
			if (value == null)
			{
				Game.LogError("Assertion failed (null): " + Game.Format(format, args));
			}
		}

		public static void Log(string format, params object[] args)
		{
			Console.WriteLine("[Game] " + Game.Format(format, args));
		}

		public static void LogError(string format, params object[] args)
		{
			Console.Error.WriteLine("[Game] Error: " + Game.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("[Game] Exception: " + exception);
		}

		public static void LogWarning(string format, params object[] args)
		{
			Console.WriteLine("[Game] Warning: " + Game.Format(format, args));
		}

		/// <summary>
		/// Adds the empire at the end of the empire list and gives it the matching index.
		/// </summary>
		public void AddEmpire(Empire empire)
		{
			Empire[] empires = new Empire[this.Empires.Length + 1];
			Array.Copy(this.Empires, empires, this.Empires.Length);
			empires[this.Empires.Length] = empire;
			empire.Index = this.Empires.Length;
			this.Empires = empires;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (Game.current == this)
			{
				Game.current = null;
			}
		}

		private static string Format(string format, object[] args)
		{
			if (format == null)
			{
				return string.Empty;
			}

			if (args == null || args.Length == 0)
			{
				return format;
			}

			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}
	}
}
