/*
 * Abstract grouping for system traitor actions, which inherit the star-system initiator checks
 * unchanged.
 */
using System.Xml.Serialization;
public abstract class SystemTraitorsActionDefinition : StarSystemActionDefinition
{
}
