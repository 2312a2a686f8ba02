using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// How an amount of one resource (the definition's name) converts into other resources: by a
/// formula of the context (with "Input" the amount), or by a plain factor.
/// </summary>
public class ResourceConverterDefinition : DatatableElement
{
	[XmlElement("To")]
	public ResourceConverterDefinition.ToConverter[] ToConverters { get; set; }

	public class ToConverter
	{
		[XmlIgnore]
		public StaticString To { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableTo
		{
			get
			{
				return this.To;
			}

			set
			{
				this.To = value;
			}
		}

		[XmlElement("InterpreterModifier")]
		public ResourceConverterDefinition.FormulaModifier InterpreterModifier { get; set; }

		[XmlElement("Modifier")]
		public ResourceConverterDefinition.FactorModifier Modifier { get; set; }
	}

	public class FormulaModifier
	{
		private object[] tokens;

		[XmlText]
		public string Formula { get; set; }

		public float GetValue(InterpreterContext context)
		{
			if (this.tokens == null)
			{
				this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
			}

			return Interpreter.ToFloat(Interpreter.Execute(this.tokens, context));
		}
	}

	public class FactorModifier
	{
		[XmlText]
		public float Value { get; set; }
	}
}
