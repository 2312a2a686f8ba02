// Stand-in for the Cyrotor framework: passes when its formula holds in the context (a number passes when not zero).
namespace Cyrotor.Unity.Framework
{
	public class InterpreterPrerequisite : Prerequisite
	{
		private object[] tokens;

		public override string PrerequisiteContent
		{
			get
			{
				return base.PrerequisiteContent;
			}

			protected set
			{
				base.PrerequisiteContent = value;
				this.tokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
		}

		public override bool Check(PrerequisiteContext context)
		{
			InterpreterContext interpreterContext = context != null ? context.InterpreterContext : new InterpreterContext();
			bool result = Interpreter.ToBool(Interpreter.Execute(this.tokens, interpreterContext));
			return result != this.Inverted;
		}
	}
}
