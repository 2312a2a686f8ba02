// Stand-in for the framework's agency: one department of an empire, with its life cycle and turn passes.
namespace Cyrotor.Unity.Game
{
	using System.Collections;
	using System.IO;
	using System.Text;
	using Cyrotor.Serialization;

	public abstract class Agency : ISerializable
	{
		protected Agency(Empire empire)
		{
			this.Empire = empire;
		}

		public delegate IEnumerator Action(string context, string name);

		public Empire Empire { get; private set; }

		public Game Game { get; protected set; }

		public bool IsInitialized { get; private set; }

		public bool HasBeenLoaded { get; private set; }

		public virtual byte[] DumpAsBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(this.GetType().FullName);
				}

				return stream.ToArray();
			}
		}

		public virtual void DumpAsText(StringBuilder content, string indent)
		{
			content.Append(indent).AppendLine(this.GetType().Name);
		}

		public IEnumerator Initialize()
		{
			IEnumerator enumerator = this.OnInitialize();
			while (enumerator != null && enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}

			this.IsInitialized = true;
		}

		public IEnumerator Load()
		{
			return this.OnLoad();
		}

		public IEnumerator LoadGame(Game game)
		{
			this.Game = game;
			return this.LoadGameAndMarkLoaded(game);
		}

		public void Release()
		{
			this.OnRelease();
			this.Game = null;
			this.HasBeenLoaded = false;
		}

		public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public override string ToString()
		{
			return string.Format("{0} of empire #{1}", this.GetType().Name, (this.Empire != null) ? this.Empire.Index : -1);
		}

		protected virtual IEnumerator OnInitialize()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoadGame(Game game)
		{
			yield break;
		}

		private IEnumerator LoadGameAndMarkLoaded(Game game)
		{
			IEnumerator enumerator = this.OnLoadGame(game);
			while (enumerator != null && enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}

			this.HasBeenLoaded = true;
		}

		protected virtual void OnRelease()
		{
		}
	}
}
