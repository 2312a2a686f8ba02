// Stand-in for the framework's empire: a simulation object that holds agencies, runs their turn passes and dispatches orders to them.
namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Game.Orders;
	using Cyrotor.Unity.Simulation;

	public class Empire : SimulationObjectWrapper, IGameEntity
	{
		private readonly List<Agency> agencies = new List<Agency>();

		private readonly Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();

		private readonly Dictionary<string, List<Pass>> passesByState = new Dictionary<string, List<Pass>>();

		protected Empire(GameEntityGUID guid, StaticString name) : base(name)
		{
			this.GUID = guid;
			this.Index = -1;
		}

		/// <summary>
		/// Writes each agency under its type's name; read back into the agencies the empire holds.
		/// </summary>
		public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			foreach (Agency agency in this.agencies)
			{
				serializer.SerializeElement<Agency>(agency.GetType().Name, agency);
			}
		}

		public IReadOnlyList<Agency> Agencies
		{
			get
			{
				return this.agencies;
			}
		}

		public GameEntityGUID GUID { get; private set; }

		public int Index { get; set; }

		public void AddAgency(Agency agency)
		{
			if (agency == null || this.agencies.Contains(agency))
			{
				return;
			}

			this.agencies.Add(agency);
			foreach (KeyValuePair<Type, OrderProcessorInfo> pair in OrderProcessorInfo.Collect(agency))
			{
				if (!this.orderProcessorInfoByType.ContainsKey(pair.Key))
				{
					this.orderProcessorInfoByType.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Runs the passes registered for a game state, each after the passes it names as dependencies.
		/// </summary>
		public IEnumerator DoPasses(string stateName)
		{
			List<Pass> passes;
			if (!this.passesByState.TryGetValue(stateName, out passes))
			{
				yield break;
			}

			HashSet<string> done = new HashSet<string>();
			HashSet<string> registered = new HashSet<string>();
			foreach (Pass pass in passes)
			{
				registered.Add(pass.Name);
			}

			List<Pass> pending = new List<Pass>(passes);
			while (pending.Count > 0)
			{
				Pass next = pending.Find(pass => Array.TrueForAll(pass.Dependencies, dependency => done.Contains(dependency) || !registered.Contains(dependency)));
				if (next == null)
				{
					// A dependency cycle: the rest runs in registration order.
					next = pending[0];
				}

				pending.Remove(next);
				IEnumerator enumerator = next.Action(stateName, next.Name);
				while (enumerator != null && enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}

				done.Add(next.Name);
			}
		}

		public T GetAgency<T>() where T : Agency
		{
			foreach (Agency agency in this.agencies)
			{
				T result = agency as T;
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		public IEnumerator Initialize()
		{
			this.CreateAgencies();
			IEnumerator enumerator = this.OnInitialize();
			while (enumerator != null && enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}

			foreach (Agency agency in this.agencies.ToArray())
			{
				enumerator = agency.Initialize();
				while (enumerator != null && enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		public IEnumerator Load()
		{
			IEnumerator enumerator = this.OnLoad();
			while (enumerator != null && enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}

			foreach (Agency agency in this.agencies.ToArray())
			{
				enumerator = agency.Load();
				while (enumerator != null && enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		public IEnumerator LoadGame(Game game)
		{
			IEnumerator enumerator = this.OnLoadGame(game);
			while (enumerator != null && enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}

			foreach (Agency agency in this.agencies.ToArray())
			{
				enumerator = agency.LoadGame(game);
				while (enumerator != null && enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		/// <summary>
		/// Runs the preprocessor bound to the order's type; an order no agency handles is refused.
		/// </summary>
		public bool PreprocessOrder(Cyrotor.Unity.Game.Orders.Order order)
		{
			OrderProcessorInfo info;
			if (order == null || !this.orderProcessorInfoByType.TryGetValue(order.GetType(), out info))
			{
				return false;
			}

			return info.Preprocess(order);
		}

		/// <summary>
		/// Runs the processor bound to the order's type; an order no agency handles does nothing.
		/// </summary>
		public IEnumerator ProcessOrder(Cyrotor.Unity.Game.Orders.Order order)
		{
			OrderProcessorInfo info;
			if (order == null || !this.orderProcessorInfoByType.TryGetValue(order.GetType(), out info))
			{
				yield break;
			}

			IEnumerator enumerator = info.Process(order);
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public void RegisterPass(string stateName, string passName, Agency.Action action, params string[] dependencies)
		{
			List<Pass> passes;
			if (!this.passesByState.TryGetValue(stateName, out passes))
			{
				passes = new List<Pass>();
				this.passesByState.Add(stateName, passes);
			}

			passes.Add(new Pass(passName, action, dependencies ?? new string[0]));
		}

		public void Release()
		{
			foreach (Agency agency in this.agencies.ToArray())
			{
				agency.Release();
			}

			this.OnRelease();
			this.agencies.Clear();
			this.orderProcessorInfoByType.Clear();
			this.passesByState.Clear();
		}

		public int CompareTo(Empire other)
		{
			return other == null ? 1 : this.Index.CompareTo(other.Index);
		}

		public override string ToString()
		{
			return string.Format("Empire#{0} {1}", this.Index, this.Name);
		}

		protected virtual void CreateAgencies()
		{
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

		protected virtual void OnRelease()
		{
		}

		private class Pass
		{
			public Pass(string name, Agency.Action action, string[] dependencies)
			{
				this.Name = name;
				this.Action = action;
				this.Dependencies = dependencies;
			}

			public Agency.Action Action { get; private set; }

			public string[] Dependencies { get; private set; }

			public string Name { get; private set; }
		}
	}
}
