// Stand-in for the framework's tooltip effect text: one parsed simulation effect (value, operator, property, tags) ready to be shown.
namespace Cyrotor.Unity.Gui.SimulationEffect
{
	using System.Text;

	public class EffectDescription
	{
		public const string OnToken = "$On";

		public const string DurationToken = "$Duration";

		public string Override { get; set; }

		public string Operator { get; set; }

		public StaticString TargetPropertyName { get; set; }

		public string Value { get; set; }

		public float ValueFloat { get; set; }

		public string Symbol { get; set; }

		public StaticString ConditionTag { get; set; }

		public StaticString WhereTag { get; set; }

		public StaticString OnTag { get; set; }

		public string On { get; set; }

		public string Where { get; set; }

		public string Format { get; set; }

		public string From { get; set; }

		public string To { get; set; }

		public StaticString Class { get; set; }

		public static string BuildDurationString(int duration)
		{
			return string.Format("{0} {1}", duration, (duration == 1) ? "turn" : "turns");
		}

		// Fills the "on" target and the duration into the override text, if it carries their tokens.
		public void ReplaceOn(string on, string duration, StringBuilder buffer)
		{
			this.On = on;
			if (string.IsNullOrEmpty(this.Override))
			{
				return;
			}

			buffer.Length = 0;
			buffer.Append(this.Override);
			buffer.Replace(EffectDescription.OnToken, on ?? string.Empty);
			buffer.Replace(EffectDescription.DurationToken, duration ?? string.Empty);
			this.Override = buffer.ToString();
		}

		// Drops the parts that repeat what the tooltip already says: an empty symbol or operator.
		public void SimplifyEffect()
		{
			if (string.IsNullOrEmpty(this.Symbol))
			{
				this.Symbol = null;
			}

			if (this.Operator == "+" && this.ValueFloat < 0f)
			{
				this.Operator = string.Empty;
			}
		}

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(this.Override))
			{
				return this.Override;
			}

			return string.Format("{0}{1} {2}", this.Operator, this.Value, this.Symbol).Trim();
		}
	}
}
