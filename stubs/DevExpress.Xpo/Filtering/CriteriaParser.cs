// Stand-in for the DevExpress criteria language parser (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Reads only a subset of the DevExpress criteria language: Or/And/Not, the six comparisons,
    /// In, Between, Is [Not] Null, positional ? parameters and function calls. DevExpress's parser
    /// also accepts arithmetic operators, Like, aggregates over collections and named parameters,
    /// and this parser rejects all of them with a CriteriaParserException.
    /// </summary>
    internal sealed class CriteriaParser
    {
        enum Kind { End, Ident, Property, Value, Symbol }
        static readonly string[] symbols = { "<>", "!=", "<=", ">=", "==", "&&", "||", "=", "<", ">", "(", ")", ",", "?", "!", "-" };
        static readonly Dictionary<string, BinaryOperatorType> binaries = new Dictionary<string, BinaryOperatorType>
        {
            ["="] = BinaryOperatorType.Equal, ["=="] = BinaryOperatorType.Equal, ["<>"] = BinaryOperatorType.NotEqual,
            ["!="] = BinaryOperatorType.NotEqual, ["<"] = BinaryOperatorType.Less, [">"] = BinaryOperatorType.Greater,
            ["<="] = BinaryOperatorType.LessOrEqual, [">="] = BinaryOperatorType.GreaterOrEqual,
        };
        readonly string text;
        readonly object[] parameters;
        int pos, parameterIndex;
        Kind kind;
        string token;
        object value;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters ?? new object[] { null };
            Next();
        }

        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            if (kind != Kind.End) throw Error("Unexpected '" + token + "'");
            return result;
        }

        CriteriaOperator ParseOr() => ParseGroup(GroupOperatorType.Or, "or", "||", ParseAnd);
        CriteriaOperator ParseAnd() => ParseGroup(GroupOperatorType.And, "and", "&&", ParseNot);

        CriteriaOperator ParseGroup(GroupOperatorType type, string word, string symbol, Func<CriteriaOperator> operand)
        {
            var list = new List<CriteriaOperator> { operand() };
            while (IsWord(word) || IsSymbol(symbol))
            {
                Next();
                list.Add(operand());
            }
            return list.Count == 1 ? list[0] : new GroupOperator(type, list);
        }

        CriteriaOperator ParseNot()
        {
            if (!IsWord("not") && !IsSymbol("!")) return ParseComparison();
            Next();
            return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
        }

        CriteriaOperator ParseComparison()
        {
            var left = ParsePrimary();
            if (kind == Kind.Symbol && binaries.TryGetValue(token, out var op))
            {
                Next();
                return new BinaryOperator(left, ParsePrimary(), op);
            }
            if (IsWord("in"))
            {
                Next();
                return new InOperator(left, ParseArguments());
            }
            if (IsWord("between"))
            {
                Next();
                var args = ParseArguments();
                if (args.Count != 2) throw Error("Between needs two values");
                return new BetweenOperator(left, args[0], args[1]);
            }
            if (IsWord("is"))
            {
                Next();
                bool negate = IsWord("not");
                if (negate) Next();
                if (!IsWord("null")) throw Error("Expected Null");
                Next();
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return negate ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            return left;
        }

        List<CriteriaOperator> ParseArguments()
        {
            Expect("(");
            var list = new List<CriteriaOperator>();
            if (!IsSymbol(")"))
                do
                {
                    if (list.Count > 0) Next();
                    list.Add(ParseOr());
                } while (IsSymbol(","));
            Expect(")");
            return list;
        }

        CriteriaOperator ParsePrimary()
        {
            if (IsSymbol("("))
            {
                Next();
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (IsSymbol("?"))
            {
                if (parameterIndex >= parameters.Length) throw Error("Too few parameters");
                Next();
                return new OperandValue(parameters[parameterIndex++]);
            }
            // A minus sign is taken only directly before a number literal, so -[Price] or -(1)
            // fails with "Number expected". DevExpress's criteria language allows unary minus on
            // any expression.
            if (IsSymbol("-"))
            {
                Next();
                if (kind != Kind.Value || !(value is IConvertible)) throw Error("Number expected after '-'");
                var negative = value is decimal d ? -d : value is long l ? -l : value is double x ? -x : (object)(-(int)value);
                Next();
                return new OperandValue(negative);
            }
            var current = token;
            switch (kind)
            {
                case Kind.Value:
                    var v = value;
                    Next();
                    return new OperandValue(v);
                case Kind.Property:
                    Next();
                    return new OperandProperty(current);
                case Kind.Ident:
                    Next();
                    switch (current.ToLowerInvariant())
                    {
                        case "true": return new OperandValue(true);
                        case "false": return new OperandValue(false);
                        case "null": return new OperandValue(null);
                    }
                    if (!IsSymbol("(")) return new OperandProperty(current);
                    var args = ParseArguments();
                    return current.Equals("IsNull", StringComparison.OrdinalIgnoreCase) && args.Count == 1
                        ? new UnaryOperator(UnaryOperatorType.IsNull, args[0])
                        : new FunctionOperator(current, args);
            }
            throw Error(kind == Kind.End ? "Unexpected end" : "Unexpected '" + current + "'");
        }

        bool IsWord(string word) => kind == Kind.Ident && string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        bool IsSymbol(string symbol) => kind == Kind.Symbol && token == symbol;

        void Expect(string symbol)
        {
            if (!IsSymbol(symbol)) throw Error($"Expected '{symbol}'");
            Next();
        }

        CriteriaParserException Error(string message) => new CriteriaParserException($"{message} at position {pos} in criteria: {text}");

        void Next()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            value = null;
            if (pos >= text.Length) { kind = Kind.End; token = ""; return; }
            char c = text[pos];
            int start = pos;
            if (c == '\'')
            {
                var sb = new System.Text.StringBuilder();
                for (pos++; ; pos++)
                {
                    if (pos >= text.Length) throw Error("Unterminated string");
                    if (text[pos] == '\'') { if (pos + 1 < text.Length && text[pos + 1] == '\'') pos++; else break; }
                    sb.Append(text[pos]);
                }
                pos++;
                Set(Kind.Value, sb.ToString(), sb.ToString());
            }
            else if (c == '[') Set(Kind.Property, Until(']'), null);
            else if (c == '{') Set(Kind.Value, null, Guid.Parse(Until('}')));
            else if (text.Substring(pos).StartsWith("##Enum#", StringComparison.Ordinal))
            {
                pos += 6;
                var parts = Until('#').Split(',');
                var type = EnumProcessingHelper.Find(parts[0].Trim()) ?? throw Error("Unknown enum " + parts[0]);
                Set(Kind.Value, null, Enum.Parse(type, parts[1].Trim()));
            }
            else if (c == '#') Set(Kind.Value, null, DateTime.Parse(Until('#'), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            else if (char.IsDigit(c) || c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.' || char.ToLowerInvariant(text[pos]) == 'e'
                       || (text[pos] == '+' || text[pos] == '-') && char.ToLowerInvariant(text[pos - 1]) == 'e')) pos++;
                var number = text.Substring(start, pos - start);
                // A literal with a point or exponent becomes decimal when it fits and double
                // otherwise. For example, 1.5 gives decimal 1.5, and 1e30 exceeds decimal's range
                // and gives a double. DevExpress reads an unsuffixed 1.5 as double and needs an m
                // suffix for decimal.
                object parsed = number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0
                    ? int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (object)long.Parse(number, CultureInfo.InvariantCulture)
                    : decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var m) ? m : (object)double.Parse(number, CultureInfo.InvariantCulture);
                Set(Kind.Value, number, parsed);
            }
            else if (char.IsLetter(c) || c == '_' || c == '^')
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.' || text[pos] == '^')) pos++;
                Set(Kind.Ident, text.Substring(start, pos - start), null);
            }
            else
            {
                var symbol = symbols.FirstOrDefault(s => string.CompareOrdinal(text, pos, s, 0, s.Length) == 0) ?? throw Error("Unexpected character '" + c + "'");
                pos += symbol.Length;
                Set(Kind.Symbol, symbol, null);
            }
        }

        string Until(char close)
        {
            int end = text.IndexOf(close, pos + 1);
            if (end < 0) throw Error("Missing '" + close + "'");
            var inner = text.Substring(pos + 1, end - pos - 1);
            pos = end + 1;
            return inner;
        }

        void Set(Kind k, string t, object v)
        {
            kind = k;
            token = t;
            value = v;
        }
    }
}
