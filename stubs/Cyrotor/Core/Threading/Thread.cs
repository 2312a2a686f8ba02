// Stand-in for the framework's named worker thread, over a system thread.
using System;

namespace Cyrotor.Threading
{
	public class Thread
	{
		private readonly System.Threading.Thread thread;

		public Thread(string name, Action start)
		{
			this.thread = new System.Threading.Thread(new System.Threading.ThreadStart(start));
			this.thread.Name = name;
			this.thread.IsBackground = true;
		}

		public Thread(string name, Action<object> start)
		{
			this.thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(start));
			this.thread.Name = name;
			this.thread.IsBackground = true;
		}

		public void Start()
		{
			this.thread.Start();
		}
	}
}
