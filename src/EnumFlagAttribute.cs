using System;

/// <summary>
/// Marks a flags enum field so that several of its values can be picked together.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumFlagAttribute : Attribute
{
}
