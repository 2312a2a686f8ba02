// Stand-in for the Cyrotor framework: marks a member that holds a reference to another service.
using System;

namespace Cyrotor.Unity.Framework
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class AncillaryAttribute : Attribute
	{
	}
}
