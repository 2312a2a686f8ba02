// Stand-in for the framework's GUI: the children found by AgeTransform.GetChildren, readable as a list or as an array.
using System.Collections.Generic;

public class AgeChildList<T> : List<T>
{
	public static implicit operator T[](AgeChildList<T> children)
	{
		return (children == null) ? null : children.ToArray();
	}
}
