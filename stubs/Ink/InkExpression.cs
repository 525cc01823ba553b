// Stand-in for the ink story runtime (Ink.Runtime): the small expression evaluator of the stand-in's own
// story format (conditions, {interpolation} and "call" items; see Story.cs for the format).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ink.Runtime
{
    internal sealed class InkExpression
    {
        private enum TokenKind { Number, String, Ident, Op, LParen, RParen, Comma, End }

        private struct Token
        {
            public TokenKind Kind;
            public string Text;
        }

        private readonly List<Token> _tokens;
        private readonly Story _story;
        private int _pos;

        private InkExpression(string source, Story story)
        {
            _tokens = Tokenize(source);
            _story = story;
        }

        public static object Evaluate(string source, Story story)
        {
            var parser = new InkExpression(source, story);
            Func<object> node = parser.ParseOr();
            if (parser.Peek.Kind != TokenKind.End)
            {
                throw new StoryException("Unexpected '" + parser.Peek.Text + "' in expression: " + source);
            }
            return node();
        }

        private Token Peek => _tokens[_pos];

        private bool AcceptOp(params string[] ops)
        {
            var t = Peek;
            if (t.Kind == TokenKind.Op || t.Kind == TokenKind.Ident)
            {
                foreach (var op in ops)
                {
                    if (t.Text == op)
                    {
                        _pos++;
                        return true;
                    }
                }
            }
            return false;
        }

        private Func<object> ParseOr()
        {
            var left = ParseAnd();
            while (AcceptOp("||", "or"))
            {
                var l = left;
                var r = ParseAnd();
                left = () => InkValue.IsTruthy(l()) || InkValue.IsTruthy(r());
            }
            return left;
        }

        private Func<object> ParseAnd()
        {
            var left = ParseEquality();
            while (AcceptOp("&&", "and"))
            {
                var l = left;
                var r = ParseEquality();
                left = () => InkValue.IsTruthy(l()) && InkValue.IsTruthy(r());
            }
            return left;
        }

        private Func<object> ParseEquality()
        {
            var left = ParseComparison();
            while (true)
            {
                string op = Peek.Text;
                if (!AcceptOp("==", "!="))
                {
                    return left;
                }
                var l = left;
                var r = ParseComparison();
                bool negate = op == "!=";
                left = () => AreEqual(l(), r()) != negate;
            }
        }

        private Func<object> ParseComparison()
        {
            var left = ParseAdditive();
            while (true)
            {
                string op = Peek.Text;
                if (!AcceptOp("<", ">", "<=", ">="))
                {
                    return left;
                }
                var l = left;
                var r = ParseAdditive();
                left = () =>
                {
                    double a = ToNumber(l()), b = ToNumber(r());
                    switch (op)
                    {
                        case "<": return a < b;
                        case ">": return a > b;
                        case "<=": return a <= b;
                        default: return a >= b;
                    }
                };
            }
        }

        private Func<object> ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                string op = Peek.Text;
                if (!AcceptOp("+", "-"))
                {
                    return left;
                }
                var l = left;
                var r = ParseMultiplicative();
                left = () => Arithmetic(op, l(), r());
            }
        }

        private Func<object> ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                string op = Peek.Text;
                if (!AcceptOp("*", "/", "%"))
                {
                    return left;
                }
                var l = left;
                var r = ParseUnary();
                left = () => Arithmetic(op, l(), r());
            }
        }

        private Func<object> ParseUnary()
        {
            if (AcceptOp("!", "not"))
            {
                var operand = ParseUnary();
                return () => !InkValue.IsTruthy(operand());
            }
            if (AcceptOp("-"))
            {
                var operand = ParseUnary();
                return () =>
                {
                    var v = operand();
                    if (v is int i) return -i;
                    return (float)-ToNumber(v);
                };
            }
            return ParsePrimary();
        }

        private Func<object> ParsePrimary()
        {
            var t = Peek;
            _pos++;
            switch (t.Kind)
            {
                case TokenKind.Number:
                {
                    object value;
                    if (t.Text.Contains("."))
                    {
                        value = float.Parse(t.Text, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = int.Parse(t.Text, CultureInfo.InvariantCulture);
                    }
                    return () => value;
                }
                case TokenKind.String:
                {
                    string value = t.Text;
                    return () => value;
                }
                case TokenKind.LParen:
                {
                    var inner = ParseOr();
                    Expect(TokenKind.RParen, ")");
                    return inner;
                }
                case TokenKind.Ident:
                {
                    string name = t.Text;
                    if (name == "true") return () => true;
                    if (name == "false") return () => false;
                    if (Peek.Kind == TokenKind.LParen)
                    {
                        _pos++;
                        var args = new List<Func<object>>();
                        if (Peek.Kind != TokenKind.RParen)
                        {
                            args.Add(ParseOr());
                            while (Peek.Kind == TokenKind.Comma)
                            {
                                _pos++;
                                args.Add(ParseOr());
                            }
                        }
                        Expect(TokenKind.RParen, ")");
                        var story = _story;
                        return () =>
                        {
                            var values = new object[args.Count];
                            for (int i = 0; i < args.Count; i++)
                            {
                                values[i] = args[i]();
                            }
                            return story.CallFunction(name, values);
                        };
                    }
                    var s = _story;
                    return () => s.ResolveName(name);
                }
                default:
                    throw new StoryException("Unexpected '" + t.Text + "' in expression");
            }
        }

        private void Expect(TokenKind kind, string text)
        {
            if (Peek.Kind != kind)
            {
                throw new StoryException("Expected '" + text + "' in expression");
            }
            _pos++;
        }

        private static bool AreEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return ToNumber(a) == ToNumber(b);
            }
            if (a is bool && IsNumber(b) || b is bool && IsNumber(a))
            {
                return ToNumber(a) == ToNumber(b);
            }
            return a.Equals(b);
        }

        private static bool IsNumber(object v)
        {
            return v is int || v is float;
        }

        private static double ToNumber(object v)
        {
            switch (v)
            {
                case int i: return i;
                case float f: return f;
                case bool b: return b ? 1 : 0;
                case null: return 0;
                case string s:
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                    throw new StoryException("Cannot use text '" + s + "' as a number");
                default: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
        }

        private static object Arithmetic(string op, object a, object b)
        {
            if (op == "+" && (a is string || b is string))
            {
                return InkValue.ToText(a) + InkValue.ToText(b);
            }
            bool ints = (a is int || a is bool) && (b is int || b is bool);
            if (ints)
            {
                int x = (int)ToNumber(a), y = (int)ToNumber(b);
                switch (op)
                {
                    case "+": return x + y;
                    case "-": return x - y;
                    case "*": return x * y;
                    case "/":
                        if (y == 0) throw new StoryException("Division by zero");
                        return x / y;
                    default:
                        if (y == 0) throw new StoryException("Division by zero");
                        return x % y;
                }
            }
            double p = ToNumber(a), q = ToNumber(b);
            switch (op)
            {
                case "+": return (float)(p + q);
                case "-": return (float)(p - q);
                case "*": return (float)(p * q);
                case "/": return (float)(p / q);
                default: return (float)(p % q);
            }
        }

        private static List<Token> Tokenize(string source)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < source.Length && char.IsDigit(source[i + 1])))
                {
                    int start = i;
                    while (i < source.Length && (char.IsDigit(source[i]) || source[i] == '.'))
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = source.Substring(start, i - start) });
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    // A dot is kept inside a name, so knot.stitch becomes one name that
                    // ResolveName looks up whole and, unless a variable or knot has exactly that
                    // name, rejects as unresolved; ink gives the stitch's visit count for such a
                    // path.
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '_' || source[i] == '.'))
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Ident, Text = source.Substring(start, i - start) });
                    continue;
                }
                if (c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < source.Length && source[i] != '"')
                    {
                        if (source[i] == '\\' && i + 1 < source.Length)
                        {
                            i++;
                        }
                        sb.Append(source[i]);
                        i++;
                    }
                    if (i >= source.Length)
                    {
                        throw new StoryException("Unterminated string in expression: " + source);
                    }
                    i++;
                    tokens.Add(new Token { Kind = TokenKind.String, Text = sb.ToString() });
                    continue;
                }
                if (c == '(') { tokens.Add(new Token { Kind = TokenKind.LParen, Text = "(" }); i++; continue; }
                if (c == ')') { tokens.Add(new Token { Kind = TokenKind.RParen, Text = ")" }); i++; continue; }
                if (c == ',') { tokens.Add(new Token { Kind = TokenKind.Comma, Text = "," }); i++; continue; }
                string two = i + 1 < source.Length ? source.Substring(i, 2) : null;
                if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == "<=" || two == ">=")
                {
                    tokens.Add(new Token { Kind = TokenKind.Op, Text = two });
                    i += 2;
                    continue;
                }
                if ("!<>+-*/%".IndexOf(c) >= 0)
                {
                    tokens.Add(new Token { Kind = TokenKind.Op, Text = c.ToString() });
                    i++;
                    continue;
                }
                throw new StoryException("Unexpected character '" + c + "' in expression: " + source);
            }
            tokens.Add(new Token { Kind = TokenKind.End, Text = "end of expression" });
            return tokens;
        }
    }
}
