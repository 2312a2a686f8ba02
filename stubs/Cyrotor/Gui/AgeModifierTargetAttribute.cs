// Stand-in for the framework's GUI animation: marks a property that modifiers may animate.
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class AgeModifierTargetAttribute : Attribute
{
}
