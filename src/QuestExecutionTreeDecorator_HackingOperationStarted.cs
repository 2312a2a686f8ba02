/*
 * Reacts to a hacking-operation-started event and succeeds when the operation passes every
 * configured filter, writing the event's game node to OutputNode. Initialize binds the optional
 * hacker-empire, traced-empire and output arguments to quest variables by name, and Execute reads
 * them afterwards. Execute applies the filters in a fixed order: first the empire that started the
 * operation, then a traced-empire check that looks up the traced operation through the hacking
 * service, then the regular-or-trace filter rule. A filter that rejects the event returns Running
 * so the node waits for the next event, while an unreadable input returns Failure.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_HackingOperationStarted : QuestExecutionTreeDecorator_EmpireEvent<EventHackingOperationStarted>
{
	public QuestExecutionTreeDecorator_HackingOperationStarted()
	{
	}
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HackerEmpire")]
	public QuestInputArgument InputHackerEmpire { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TracedEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument InputTracedEmpire { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputNode { get; set; }
	[XmlAttribute(Type = typeof(HackingOperationFilteringRule), AttributeName = "HackingOperationFilter")]
	[DefaultValue(HackingOperationFilteringRule.None)]
	public HackingOperationFilteringRule OperationFilteringRule { get; set; }
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// The filter rule is read or written as an attribute only for data of version 1 or later.
		// For older data the property keeps its current value.
		if (versionNumber >= 1u)
		{
			this.OperationFilteringRule = serializer.SerializeAttribute<HackingOperationFilteringRule>("OperationFilteringRule", this.OperationFilteringRule);
		}
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputHackerEmpire = serializer.SerializeElement<QuestInputArgument>("InputNode", this.InputHackerEmpire);
		this.InputTracedEmpire = serializer.SerializeElement<QuestInputArgument>("InputTracedEmpire", this.InputTracedEmpire);
		this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
	}
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// An argument left null disables its filter. A supplied argument that cannot be resolved
		// fails initialization.
		if (this.InputHackerEmpire != null)
		{
			this.InputHackerEmpire = new QuestInputArgument(this.InputHackerEmpire.VarName, context.RetrieveQuestVariableByName(this.InputHackerEmpire.VarName));
			if (!this.InputHackerEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.InputTracedEmpire != null)
		{
			this.InputTracedEmpire = new QuestInputArgument(this.InputTracedEmpire.VarName, context.RetrieveQuestVariableByName(this.InputTracedEmpire.VarName));
			if (!this.InputTracedEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.OutputNode != null)
		{
			this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
			if (!this.OutputNode.IsValid)
			{
				return false;
			}
		}
		return true;
	}
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHackingOperationStarted e)
	{
		if (this.InputHackerEmpire != null)
		{
			Empire hackerEmpire;
			if (!this.InputHackerEmpire.TryGetValue<Empire>(out hackerEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input node !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			// Only the empire that started the operation is compared with the hacker empire.
			if (e.HackingOperation.Start.Empire != hackerEmpire)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputTracedEmpire != null)
		{
			Empire tracedEmpire = null;
			if (!this.InputTracedEmpire.TryGetValue<Empire>(out tracedEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TracedEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			// The traced-empire filter admits only trace operations whose traced operation, found
			// by its GUID, belongs to that empire. If the traced operation is not found, the node
			// also keeps running.
			if (!e.HackingOperation.IsTraceOperation)
			{
				return QuestExecutionState.Running;
			}
			IHackingService service = Services.GetService<IHackingService>();
			Game.AssertNotNull(service);
			HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(e.HackingOperation.TracedOperationGUID);
			if (hackingOperationByGUID == null || hackingOperationByGUID.EmpireIndex != tracedEmpire.Index)
			{
				return QuestExecutionState.Running;
			}
		}
		// None, or any value not listed, applies no filter. Combined with a traced empire,
		// OnlyRegular can never succeed, because the traced-empire check already requires a trace
		// operation.
		switch (this.OperationFilteringRule)
		{
		case HackingOperationFilteringRule.OnlyRegular:
			if (e.HackingOperation.IsTraceOperation)
			{
				return QuestExecutionState.Running;
			}
			break;
		case HackingOperationFilteringRule.OnlyTrace:
			if (!e.HackingOperation.IsTraceOperation)
			{
				return QuestExecutionState.Running;
			}
			break;
		}
		if (this.OutputNode != null && this.OutputNode.IsValid)
		{
			// The node written out comes from the event itself, not from the hacking operation.
			this.OutputNode.OutputVariable.Object = e.GameNode;
		}
		return QuestExecutionState.Success;
	}
}
