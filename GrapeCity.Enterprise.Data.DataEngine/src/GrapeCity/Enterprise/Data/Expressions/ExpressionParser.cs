/*
 * Turns the text of a report expression into a tree of ExpressionInfo nodes. The constructor
 * splits the whole text into tokens at once and ends the list with an End token. ParseAll then
 * walks that list with one shared cursor, _position, by recursive descent. ParseLevel handles the
 * binary levels and Not, ParseUnary handles signs and ^, ParsePostfix handles member access after
 * a call or parenthesis, and ParsePrimary reads literals, names, paths and calls. Each node keeps
 * the trimmed source it came from, and every lexical or grammar error is an ArgumentException
 * quoting the whole text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions.Language.Intrinsic;

namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// Reads the VB expression language of reports: literals, Nothing, names such as
	/// Fields!Amount.Value, calls with qualifiers, and the VB operators with their precedence.
	/// </summary>
	internal sealed class ExpressionParser
	{
		/// <summary>
		/// End is always the last token, so looking one token ahead of any other token stays inside
		/// the list.
		/// </summary>
		private enum TokenKind { End, Number, String, Name, Symbol }

		/// <summary>
		/// Start and End are character offsets into _text, with End exclusive. Text holds the raw
		/// source for numbers, strings and names, but the matched symbol for symbols. Value holds
		/// the parsed number, the unescaped string or the symbol.
		/// </summary>
		private struct Token
		{
			public TokenKind Kind;
			public string Text;
			public object Value;
			public int Start;
			public int End;
		}

		/// <summary>
		/// Two-character symbols come first because the first match wins; with "&lt;" ahead of
		/// "&lt;=", the text a&lt;=b would read as "&lt;" then "=".
		/// </summary>
		private static readonly string[] Symbols = { "<>", "<=", ">=", "(", ")", ",", ".", "!", "&", "+", "-", "*", "/", "\\", "^", "=", "<", ">" };

		/// <summary>
		/// Spelling of each operator, used by OperatorText and by ParseLevel's matching. "-" and
		/// "+" appear twice, once binary and once unary.
		/// </summary>
		private static readonly (string Text, OperatorType Op)[] Operators =
		{
			("+", OperatorType.Add), ("-", OperatorType.Subtract), ("*", OperatorType.Multiply), ("/", OperatorType.Divide),
			("\\", OperatorType.IntegerDivide), ("Mod", OperatorType.Modulus), ("^", OperatorType.Power), ("&", OperatorType.Concatenate),
			("=", OperatorType.Equal), ("<>", OperatorType.NotEqual), ("<", OperatorType.LessThan), ("<=", OperatorType.LessThanOrEqual),
			(">", OperatorType.GreaterThan), (">=", OperatorType.GreaterThanOrEqual), ("Like", OperatorType.Like), ("Is", OperatorType.Is),
			("IsNot", OperatorType.IsNot), ("And", OperatorType.And), ("Or", OperatorType.Or), ("Xor", OperatorType.Xor),
			("AndAlso", OperatorType.AndAlso), ("OrElse", OperatorType.OrElse), ("Not", OperatorType.Not), ("-", OperatorType.Negate),
			("+", OperatorType.Plus)
		};

		// Binary operators from the loosest to the tightest binding; unary minus and ^ bind tighter still.
		private static readonly OperatorType[][] Levels =
		{
			new[] { OperatorType.Xor },
			new[] { OperatorType.Or, OperatorType.OrElse },
			new[] { OperatorType.And, OperatorType.AndAlso },
			null,
			new[] { OperatorType.Equal, OperatorType.NotEqual, OperatorType.LessThan, OperatorType.LessThanOrEqual, OperatorType.GreaterThan, OperatorType.GreaterThanOrEqual, OperatorType.Like, OperatorType.Is, OperatorType.IsNot },
			new[] { OperatorType.Concatenate },
			new[] { OperatorType.Add, OperatorType.Subtract },
			new[] { OperatorType.Modulus },
			new[] { OperatorType.IntegerDivide },
			new[] { OperatorType.Multiply, OperatorType.Divide }
		};

		private readonly string _text;
		private readonly List<Token> _tokens = new List<Token>();
		/// <summary>
		/// Index of Current in _tokens; it only moves forward and is never reset.
		/// </summary>
		private int _position;

		/// <summary>
		/// Tokenizing here means an unterminated string or an unknown character throws from the
		/// constructor, before ParseAll runs.
		/// </summary>
		public ExpressionParser(string text)
		{
			_text = text;
			Tokenize();
		}

		public static string OperatorText(OperatorType op) => Operators.First(o => o.Op == op).Text;

		/// <summary>
		/// Parses one expression and requires that nothing follows it. Empty text fails in
		/// ParsePrimary with "unexpected end", and "1 2" fails here with "unexpected '2'".
		/// </summary>
		public ExpressionInfo ParseAll()
		{
			ExpressionInfo result = ParseLevel(0);
			if (Current.Kind != TokenKind.End)
			{
				throw Error("unexpected '" + Current.Text + "'");
			}
			return result;
		}

		private Token Current => _tokens[_position];

		private Token Next() => _tokens[_position++];

		private bool IsSymbol(string symbol) => Current.Kind == TokenKind.Symbol && Current.Text == symbol;

		private bool IsName(string name) => Current.Kind == TokenKind.Name && string.Equals(Current.Text, name, StringComparison.OrdinalIgnoreCase);

		private ArgumentException Error(string message) => new ArgumentException("Invalid expression '=" + _text + "': " + message);

		/// <summary>
		/// Text of a node from its first character to the end of the last consumed token, so it is
		/// called only after the node's tokens are read. For "a + b" with start 0, it takes 5
		/// characters once b is consumed.
		/// </summary>
		private string Source(int start) => _text.Substring(start, _tokens[_position - 1].End - start).Trim();

		/// <summary>
		/// Parses operands one level tighter and folds them left to right, so a - b - c becomes (a
		/// - b) - c. Past the last level it falls through to ParseUnary.
		/// </summary>
		private ExpressionInfo ParseLevel(int level)
		{
			if (level == Levels.Length)
			{
				return ParseUnary();
			}
			int start = Current.Start;
			// The null level is prefix Not, and its operand is parsed at this same level. So Not
			// Not x nests, and Not a = b becomes Not (a = b) because comparisons bind tighter.
			if (Levels[level] == null)
			{
				if (!IsName("Not"))
				{
					return ParseLevel(level + 1);
				}
				Next();
				ExpressionInfo operand = ParseLevel(level);
				return new CompoundExpressionInfo(Source(start), ExpressionResultType.Unknown, null, operand, OperatorType.Not);
			}
			ExpressionInfo left = ParseLevel(level + 1);
			while (true)
			{
				Token token = Current;
				OperatorType[] ops = Levels[level];
				// An operator matches by spelling, ignoring case, and only on a Symbol or Name
				// token. So mod is Modulus, but the string literal "Mod" never is.
				int found = Array.FindIndex(ops, op => (token.Kind == TokenKind.Symbol || token.Kind == TokenKind.Name) && string.Equals(OperatorText(op), token.Text, StringComparison.OrdinalIgnoreCase));
				if (found < 0)
				{
					return left;
				}
				Next();
				ExpressionInfo right = ParseLevel(level + 1);
				left = new CompoundExpressionInfo(Source(start), ExpressionResultType.Unknown, left, right, ops[found]);
			}
		}

		/// <summary>
		/// A sign takes its operand from ParseUnary, which already includes ^, so -2^2 is the
		/// negation of 2^2.
		/// </summary>
		private ExpressionInfo ParseUnary()
		{
			int start = Current.Start;
			if (IsSymbol("-") || IsSymbol("+"))
			{
				bool negate = Next().Text == "-";
				ExpressionInfo operand = ParseUnary();
				// A negative number is read as one constant, so -1 is a literal as in GetCellRunningValue(5,-1,-1).
				if (negate && operand is ConstantExpressionInfo constant && constant.IsLiteral && constant.ResultType == ExpressionResultType.Number)
				{
					// 2147483648 overflows int and is tokenized as a long, so -2147483648 folds to
					// a long constant. Only literal numbers fold: -x keeps a Negate node, and a
					// leading + always keeps a Plus node.
					object value = constant.Value is int i ? (object)(-i) : constant.Value is long l ? (object)(-l) : -(double)constant.Value;
					return new ConstantExpressionInfo(Source(start), value, ExpressionResultType.Number, true);
				}
				return new CompoundExpressionInfo(Source(start), ExpressionResultType.Unknown, null, operand, negate ? OperatorType.Negate : OperatorType.Plus);
			}
			ExpressionInfo left = ParsePostfix();
			// ^ folds left to right, so 2^3^2 is (2^3)^2.
			while (IsSymbol("^"))
			{
				Next();
				// A sign is accepted right after ^, as in 2^-1. Its operand is then a whole
				// ParseUnary, so 2^-3^2 becomes 2^(-(3^2)).
				ExpressionInfo right = IsSymbol("-") || IsSymbol("+") ? ParseUnary() : ParsePostfix();
				left = new CompoundExpressionInfo(Source(start), ExpressionResultType.Unknown, left, right, OperatorType.Power);
			}
			return left;
		}

		/// <summary>
		/// ParsePrimary has already absorbed any dotted path after a bare name, so this loop only
		/// acts after a call, literal or parenthesis, as in Sum(x).ToString().
		/// </summary>
		private ExpressionInfo ParsePostfix()
		{
			int start = Current.Start;
			ExpressionInfo result = ParsePrimary();
			// The lookahead index is in range because Current is a "." symbol, not the final End.
			// A "." that no name follows stops the loop.
			while (IsSymbol(".") && _tokens[_position + 1].Kind == TokenKind.Name)
			{
				Next();
				string member = Next().Text;
				if (IsSymbol("("))
				{
					ExpressionInfo[] arguments = ParseArguments();
					result = new FunctionExpressionInfo(Source(start), ExpressionResultType.Unknown, result, member, arguments);
				}
				else if (result is FunctionExpressionInfo fields && fields.Qualifier == null && fields.MethodName.Equals("Fields", StringComparison.OrdinalIgnoreCase)
					&& fields.Arguments.Length == 1 && fields.Arguments[0] is ConstantExpressionInfo name && name.Value is string)
				{
					// Fields("Name").Value is another spelling of Fields!Name.Value.
					result = new IdentifierExpressionInfo(Source(start), "Fields!" + name.Value + "." + member);
				}
				else
				{
					// A member without parentheses becomes a call with no arguments on the result
					// so far.
					result = new FunctionExpressionInfo(Source(start), ExpressionResultType.Unknown, result, member);
				}
			}
			return result;
		}

		private ExpressionInfo ParsePrimary()
		{
			int start = Current.Start;
			Token token = Next();
			switch (token.Kind)
			{
				case TokenKind.Number:
					return new ConstantExpressionInfo(token.Text, token.Value, ExpressionResultType.Number, true);
				case TokenKind.String:
					return new ConstantExpressionInfo(token.Text, token.Value, ExpressionResultType.String, true);
				case TokenKind.Symbol when token.Text == "(":
					ExpressionInfo inner = ParseLevel(0);
					Expect(")");
					return inner;
				case TokenKind.Name:
					break;
				default:
					throw Error(token.Kind == TokenKind.End ? "unexpected end" : "unexpected '" + token.Text + "'");
			}
			if (token.Text.Equals("Nothing", StringComparison.OrdinalIgnoreCase))
			{
				return NothingExpressionInfo.Create(token.Text);
			}
			if (token.Text.Equals("True", StringComparison.OrdinalIgnoreCase) || token.Text.Equals("False", StringComparison.OrdinalIgnoreCase))
			{
				// The keyword is matched ignoring case, and its length picks the value: "True" has
				// 4 characters and gives true, "False" has 5 and gives false.
				return new ConstantExpressionInfo(token.Text, token.Text.Length == 4, ExpressionResultType.Boolean, true);
			}
			// A dotted or banged path; when a call follows, its last part is the method and the rest the qualifier.
			var parts = new List<string> { token.Text };
			var separators = new List<string>();
			while ((IsSymbol(".") || IsSymbol("!")) && _tokens[_position + 1].Kind == TokenKind.Name)
			{
				separators.Add(Next().Text);
				parts.Add(Next().Text);
			}
			if (!IsSymbol("("))
			{
				return new IdentifierExpressionInfo(Source(start), Join(parts, separators, parts.Count));
			}
			string method = parts[parts.Count - 1];
			// For Math.Round(x, 2) the method is Round and the qualifier is the identifier Math; a
			// lone name such as Sum(x) has no qualifier.
			ExpressionInfo qualifier = parts.Count == 1 ? null : new IdentifierExpressionInfo(null, Join(parts, separators, parts.Count - 1));
			ExpressionInfo[] arguments = ParseArguments();
			// An unqualified call with exactly one argument, whose name parses as an IntrinsicType
			// member ignoring case, becomes a cast node instead of a call.
			if (qualifier == null && arguments.Length == 1 && Enum.TryParse(method, true, out IntrinsicType cast))
			{
				return new IntrinsicCastExpressionInfo(Source(start), arguments[0], ExpressionResultType.Unknown, cast);
			}
			return new FunctionExpressionInfo(Source(start), ExpressionResultType.Unknown, qualifier, method, arguments);
		}

		/// <summary>
		/// Rebuilds the first count parts with the separators written between them. For parts
		/// Fields, Amount, Value and separators !, ., a count of 2 gives Fields!Amount.
		/// </summary>
		private static string Join(List<string> parts, List<string> separators, int count)
		{
			string result = parts[0];
			for (int i = 1; i < count; i++)
			{
				result += separators[i - 1] + parts[i];
			}
			return result;
		}

		private ExpressionInfo[] ParseArguments()
		{
			Expect("(");
			var arguments = new List<ExpressionInfo>();
			if (!IsSymbol(")"))
			{
				// Next() consumes the comma. A comma token is always a Symbol, so this test only
				// steps past it and loops.
				do
				{
					arguments.Add(ParseLevel(0));
				}
				while (IsSymbol(",") && Next().Kind == TokenKind.Symbol);
			}
			Expect(")");
			return arguments.ToArray();
		}

		private void Expect(string symbol)
		{
			if (!IsSymbol(symbol))
			{
				throw Error("'" + symbol + "' expected");
			}
			Next();
		}

		private void Tokenize()
		{
			int i = 0;
			while (true)
			{
				while (i < _text.Length && char.IsWhiteSpace(_text[i]))
				{
					i++;
				}
				var token = new Token { Start = i };
				if (i == _text.Length)
				{
					token.Kind = TokenKind.End;
					token.End = i;
					_tokens.Add(token);
					return;
				}
				char c = _text[i];
				// A number starts with a digit or with a point followed by a digit, so .5 is a
				// number but a lone "." is a symbol.
				if (char.IsDigit(c) || (c == '.' && i + 1 < _text.Length && char.IsDigit(_text[i + 1])))
				{
					int j = i;
					while (j < _text.Length && (char.IsDigit(_text[j]) || _text[j] == '.'))
					{
						j++;
					}
					if (j < _text.Length && (_text[j] == 'E' || _text[j] == 'e'))
					{
						j++;
						if (j < _text.Length && (_text[j] == '+' || _text[j] == '-'))
						{
							j++;
						}
						while (j < _text.Length && char.IsDigit(_text[j]))
						{
							j++;
						}
					}
					string number = _text.Substring(i, j - i);
					token.Kind = TokenKind.Number;
					// Numbers keep the narrowest fit: 42 is an int, 3000000000 a long, and 1.5 or
					// 1E3 a double, since NumberStyles.None rejects points and exponents.
					token.Value = int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n
						: long.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out long l) ? l
						: (object)double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
					i = j;
				}
				else if (c == '"')
				{
					// A doubled quote stands for one quote character, so the text "a""b" yields
					// the value a"b. Reaching the end of the text first throws.
					var value = new System.Text.StringBuilder();
					int j = i + 1;
					while (true)
					{
						if (j >= _text.Length)
						{
							throw Error("unterminated string");
						}
						if (_text[j] == '"')
						{
							if (j + 1 < _text.Length && _text[j + 1] == '"')
							{
								value.Append('"');
								j += 2;
								continue;
							}
							break;
						}
						value.Append(_text[j++]);
					}
					token.Kind = TokenKind.String;
					token.Value = value.ToString();
					i = j + 1;
				}
				else if (char.IsLetter(c) || c == '_')
				{
					// Keywords such as And, Mod, Not or Nothing are also Name tokens; the parser
					// tells them apart by their text.
					int j = i;
					while (j < _text.Length && (char.IsLetterOrDigit(_text[j]) || _text[j] == '_'))
					{
						j++;
					}
					token.Kind = TokenKind.Name;
					i = j;
				}
				else
				{
					// U+2212, the minus sign some cultures format negative numbers with, reads as '-'.
					string symbol = c == '\u2212' ? "-" : Symbols.FirstOrDefault(s => string.CompareOrdinal(_text, i, s, 0, s.Length) == 0);
					if (symbol == null)
					{
						throw Error("unexpected '" + c + "'");
					}
					token.Kind = TokenKind.Symbol;
					token.Value = symbol;
					i += c == '\u2212' ? 1 : symbol.Length;
				}
				token.End = i;
				// Symbols take their text from Value, so a U+2212 minus reaches the operator
				// lookup as "-".
				token.Text = token.Kind == TokenKind.Symbol ? (string)token.Value : _text.Substring(token.Start, i - token.Start);
				_tokens.Add(token);
			}
		}
	}
}
