// Stand-in for the framework's asset reference marker: names the asset type a ResourceReferencePath field points to.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ResourceReferenceAttribute : Attribute
{
	public ResourceReferenceAttribute(Type resourceType)
	{
		this.ResourceType = resourceType;
	}

	public Type ResourceType { get; private set; }
}
