/*
 * Adds no members; it reuses the interaction restriction effect's XML data and behavior under its
 * own type.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ContextualDiplomaticTermEffect_RestrictAttack : ContextualDiplomaticTermEffect_RestrictInteraction
{
}
