using System.Collections.Generic;
using System.IO;
using Cyrotor;

/// <summary>
/// What a dynamic effect of a contextual term was set up with: the choice it belongs to (name and
/// effect index), its parameter and the diplomatic terms (demands, exchanges) it carries.
/// </summary>
public class ContextualDiplomaticTermDynamicEffectContext
{
	public ContextualDiplomaticTermDynamicEffectContext()
	{
		this.Name = StaticString.Empty;
		this.DiplomaticTerms = new List<object>();
	}

	public ContextualDiplomaticTermDynamicEffectContext(StaticString name, int effectIndex, object parameter)
		: this()
	{
		this.Name = name;
		this.EffectIndex = effectIndex;
		this.Parameter = parameter;
	}

	public StaticString Name { get; private set; }

	public int EffectIndex { get; private set; }

	public object Parameter { get; set; }

	/// <summary>
	/// The diplomatic terms the effect proposes (technology or resource demands, ...).
	/// </summary>
	public List<object> DiplomaticTerms { get; private set; }

	public void Pack(BinaryWriter writer)
	{
		writer.Write((this.Name != null) ? this.Name.ToString() : string.Empty);
		writer.Write(this.EffectIndex);
		writer.Write((this.Parameter != null) ? this.Parameter.ToString() : string.Empty);
	}

	/// <summary>
	/// Reads what Pack wrote; the parameter comes back as its text.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.Name = new StaticString(reader.ReadString());
		this.EffectIndex = reader.ReadInt32();
		string parameter = reader.ReadString();
		this.Parameter = string.IsNullOrEmpty(parameter) ? null : parameter;
	}
}
