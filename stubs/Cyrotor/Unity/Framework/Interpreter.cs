// Stand-in for the Cyrotor framework: reads formulas (numbers, + - * / % ^, comparisons, && || !,
// parentheses, min/max/abs/floor/ceil/round/sqrt/pow, names from the context, or read through a simulation path as "../Name") into reverse Polish
// tokens and runs them.
using System;
using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
	public static class Interpreter
	{
		private static readonly Dictionary<string, int> Precedences = new Dictionary<string, int>
		{
			{ "||", 1 }, { "&&", 2 }, { "==", 3 }, { "!=", 3 }, { "<", 4 }, { ">", 4 }, { "<=", 4 }, { ">=", 4 },
			{ "+", 5 }, { "-", 5 }, { "*", 6 }, { "/", 6 }, { "%", 6 }, { "^", 7 }, { "neg", 8 }, { "!", 8 },
		};

		private static readonly Dictionary<string, int> Functions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
		{
			{ "min", 2 }, { "max", 2 }, { "abs", 1 }, { "floor", 1 }, { "ceil", 1 }, { "round", 1 }, { "sqrt", 1 }, { "pow", 2 },
		};

		public static object[] TokenizeToReversePolishNotation(string formula)
		{
			if (formula == null)
			{
				throw new ArgumentNullException("formula");
			}

			List<object> output = new List<object>();
			Stack<Operator> operators = new Stack<Operator>();
			if (string.IsNullOrEmpty(formula))
			{
				return output.ToArray();
			}

			bool expectOperand = true;
			int index = 0;
			while (index < formula.Length)
			{
				char c = formula[index];
				if (char.IsWhiteSpace(c))
				{
					index++;
					continue;
				}

				if (char.IsDigit(c) || (c == '.' && index + 1 < formula.Length && char.IsDigit(formula[index + 1])))
				{
					int start = index;
					while (index < formula.Length && (char.IsDigit(formula[index]) || formula[index] == '.'))
					{
						index++;
					}

					output.Add(float.Parse(formula.Substring(start, index - start), CultureInfo.InvariantCulture));
					expectOperand = false;
					continue;
				}

				if (c == '$' && index + 1 < formula.Length && formula[index + 1] == '(')
				{
					int end = formula.IndexOf(')', index);
					if (end < 0)
					{
						throw new FormatException("Missing ')' in formula '" + formula + "'.");
					}

					output.Add(new Name(formula.Substring(index + 2, end - index - 2).Trim()));
					index = end + 1;
					expectOperand = false;
					continue;
				}

				if (char.IsLetter(c) || c == '_' || c == '$')
				{
					int start = index;
					index++;
					while (index < formula.Length && (char.IsLetterOrDigit(formula[index]) || formula[index] == '_' || formula[index] == '.'))
					{
						index++;
					}

					string word = formula.Substring(start, index - start);
					string lower = word.ToLowerInvariant();
					int next = index;
					while (next < formula.Length && char.IsWhiteSpace(formula[next]))
					{
						next++;
					}

					if (lower == "true" || lower == "false")
					{
						output.Add(lower == "true");
						expectOperand = false;
					}
					else if (lower == "and" || lower == "or" || lower == "not")
					{
						string symbol = lower == "and" ? "&&" : (lower == "or" ? "||" : "!");
						Interpreter.PushOperator(symbol, output, operators);
						expectOperand = true;
					}
					else if (next < formula.Length && formula[next] == '(' && Interpreter.Functions.ContainsKey(word))
					{
						operators.Push(new Operator(lower, Interpreter.Functions[word], true));
						expectOperand = true;
					}
					else
					{
						output.Add(new Name(word));
						expectOperand = false;
					}

					continue;
				}

				if (c == '(')
				{
					operators.Push(new Operator("(", 0, false));
					index++;
					expectOperand = true;
					continue;
				}

				if (c == ')' || c == ',')
				{
					while (operators.Count > 0 && operators.Peek().Symbol != "(")
					{
						output.Add(operators.Pop());
					}

					if (operators.Count == 0)
					{
						throw new FormatException("Unbalanced ')' in formula '" + formula + "'.");
					}

					if (c == ')')
					{
						operators.Pop();
						if (operators.Count > 0 && operators.Peek().IsFunction)
						{
							output.Add(operators.Pop());
						}

						expectOperand = false;
					}
					else
					{
						expectOperand = true;
					}

					index++;
					continue;
				}

				string two = index + 1 < formula.Length ? formula.Substring(index, 2) : null;
				string op;
				if (two != null && (two == "<=" || two == ">=" || two == "==" || two == "!=" || two == "&&" || two == "||"))
				{
					op = two;
					index += 2;
				}
				else if ("+-*/%^<>!".IndexOf(c) >= 0)
				{
					op = c.ToString();
					index++;
				}
				else if (c == '=')
				{
					op = "==";
					index++;
				}
				else
				{
					throw new FormatException("Unexpected '" + c + "' in formula '" + formula + "'.");
				}

				if (expectOperand && op == "-")
				{
					op = "neg";
				}
				else if (expectOperand && op == "+")
				{
					continue;
				}

				Interpreter.PushOperator(op, output, operators);
				expectOperand = true;
			}

			while (operators.Count > 0)
			{
				Operator remaining = operators.Pop();
				if (remaining.Symbol == "(")
				{
					throw new FormatException("Unbalanced '(' in formula '" + formula + "'.");
				}

				output.Add(remaining);
			}

			return output.ToArray();
		}

		public static object Execute(object[] tokens, InterpreterContext context)
		{
			if (tokens == null || tokens.Length == 0)
			{
				return 0f;
			}

			Stack<object> stack = new Stack<object>();
			foreach (object token in tokens)
			{
				Name name = token as Name;
				if (name != null)
				{
					stack.Push(Interpreter.Resolve(name.Text, context));
					continue;
				}

				Operator op = token as Operator;
				if (op == null)
				{
					stack.Push(token);
					continue;
				}

				if (stack.Count < op.Arity)
				{
					throw new InvalidOperationException("Missing operand for '" + op.Symbol + "'.");
				}

				object[] operands = new object[op.Arity];
				for (int i = op.Arity - 1; i >= 0; i--)
				{
					operands[i] = stack.Pop();
				}

				stack.Push(Interpreter.Apply(op.Symbol, operands));
			}

			return stack.Pop();
		}

		public static float ToFloat(object value)
		{
			if (value == null)
			{
				return 0f;
			}

			if (value is float)
			{
				return (float)value;
			}

			if (value is bool)
			{
				return (bool)value ? 1f : 0f;
			}

			if (value is string)
			{
				return float.Parse((string)value, CultureInfo.InvariantCulture);
			}

			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static bool ToBool(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}

			return Math.Abs(Interpreter.ToFloat(value)) > float.Epsilon;
		}

		private static void PushOperator(string symbol, List<object> output, Stack<Operator> operators)
		{
			int precedence = Interpreter.Precedences[symbol];
			bool rightAssociative = symbol == "^" || symbol == "neg" || symbol == "!";
			while (operators.Count > 0)
			{
				Operator top = operators.Peek();
				if (top.Symbol == "(" || top.IsFunction)
				{
					break;
				}

				int topPrecedence = Interpreter.Precedences[top.Symbol];
				if (topPrecedence > precedence || (topPrecedence == precedence && !rightAssociative))
				{
					output.Add(operators.Pop());
				}
				else
				{
					break;
				}
			}

			operators.Push(new Operator(symbol, symbol == "neg" || symbol == "!" ? 1 : 2, false));
		}

		private static object Resolve(string text, InterpreterContext context)
		{
			object value;
			if (context != null && context.TryGetValue(text, out value))
			{
				return Interpreter.ValueOf(value, null);
			}

			int dot = text.IndexOf('.');
			if (context != null && dot > 0 && context.TryGetValue(text.Substring(0, dot), out value))
			{
				return Interpreter.ValueOf(value, text.Substring(dot + 1));
			}

			if (context != null && context.TryGetValue(InterpreterContext.ContextName.ToString(), out value))
			{
				return Interpreter.ValueOf(value, text);
			}

			throw new KeyNotFoundException("The formula reads '" + text + "', which the context does not hold.");
		}

		private static object ValueOf(object value, string propertyName)
		{
			SimulationObject simulationObject = value as SimulationObject;
			if (simulationObject != null)
			{
				if (propertyName == null)
				{
					throw new InvalidOperationException("A simulation object is not a number; read one of its properties.");
				}

				// A property read through a simulation path, such as "../Name": on the first object the path reaches.
				int slash = propertyName.LastIndexOf('/');
				if (slash >= 0)
				{
					simulationObject = new SimulationPath(propertyName.Substring(0, slash)).GetFirstValidatedObject(simulationObject);
					propertyName = propertyName.Substring(slash + 1);
					if (simulationObject == null)
					{
						return 0f;
					}
				}

				return simulationObject.GetPropertyValue(new StaticString(propertyName));
			}

			if (propertyName != null)
			{
				throw new KeyNotFoundException("Cannot read '" + propertyName + "' from " + value + ".");
			}

			if (value is bool)
			{
				return value;
			}

			return Interpreter.ToFloat(value);
		}

		private static object Apply(string symbol, object[] operands)
		{
			switch (symbol)
			{
				case "neg":
					return -Interpreter.ToFloat(operands[0]);
				case "!":
					return !Interpreter.ToBool(operands[0]);
				case "&&":
					return Interpreter.ToBool(operands[0]) && Interpreter.ToBool(operands[1]);
				case "||":
					return Interpreter.ToBool(operands[0]) || Interpreter.ToBool(operands[1]);
				case "abs":
					return Math.Abs(Interpreter.ToFloat(operands[0]));
				case "floor":
					return (float)Math.Floor(Interpreter.ToFloat(operands[0]));
				case "ceil":
					return (float)Math.Ceiling(Interpreter.ToFloat(operands[0]));
				case "round":
					return (float)Math.Round(Interpreter.ToFloat(operands[0]));
				case "sqrt":
					return (float)Math.Sqrt(Interpreter.ToFloat(operands[0]));
			}

			float left = Interpreter.ToFloat(operands[0]);
			float right = Interpreter.ToFloat(operands[1]);
			switch (symbol)
			{
				case "+":
					return left + right;
				case "-":
					return left - right;
				case "*":
					return left * right;
				case "/":
					return left / right;
				case "%":
					return left % right;
				case "^":
				case "pow":
					return (float)Math.Pow(left, right);
				case "min":
					return Math.Min(left, right);
				case "max":
					return Math.Max(left, right);
				case "<":
					return left < right;
				case ">":
					return left > right;
				case "<=":
					return left <= right;
				case ">=":
					return left >= right;
				case "==":
					return left == right;
				case "!=":
					return left != right;
			}

			throw new InvalidOperationException("Unknown operator '" + symbol + "'.");
		}

		private sealed class Name
		{
			public Name(string text)
			{
				this.Text = text;
			}

			public string Text { get; private set; }

			public override string ToString()
			{
				return this.Text;
			}
		}

		private sealed class Operator
		{
			public Operator(string symbol, int arity, bool isFunction)
			{
				this.Symbol = symbol;
				this.Arity = arity;
				this.IsFunction = isFunction;
			}

			public string Symbol { get; private set; }

			public int Arity { get; private set; }

			public bool IsFunction { get; private set; }

			public override string ToString()
			{
				return this.Symbol;
			}
		}
	}
}
