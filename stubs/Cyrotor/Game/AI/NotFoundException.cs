// Stand-in for the AI module's routing error for a request URI that names nothing (answered as 404).
namespace Cyrotor.AI.Common.Routing
{
	using System;

	public class NotFoundException : Exception
	{
		public NotFoundException(string message) : base(message)
		{
		}
	}
}
