// Stand-in for the AI module's routing error for a request URI that cannot be understood (answered as 400).
namespace Cyrotor.AI.Common.Routing
{
	using System;

	public class BadRequestException : Exception
	{
		public BadRequestException(string message) : base(message)
		{
		}
	}
}
