// Stand-in for the DevExpress in-memory criteria evaluator (plain replacement, see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Data.Filtering
{
    public class ExpressionEvaluator
    {
        readonly CriteriaOperator criteria;
        /// <summary>
        /// Takes only the criteria, and property paths are resolved by reflection on each evaluated
        /// object's runtime type. DevExpress's ExpressionEvaluator constructors also take a
        /// property descriptor collection or an evaluator context descriptor that supplies property
        /// access.
        /// </summary>
        public ExpressionEvaluator(CriteriaOperator criteria) { this.criteria = criteria; }

        public object Evaluate(object theObject) => ReferenceEquals(criteria, null) ? null : criteria.Accept(new Visitor(theObject));
        public bool Fit(object theObject) => ReferenceEquals(criteria, null) || Evaluate(theObject) is bool b && b;

        sealed class Visitor : ICriteriaVisitor<object>
        {
            static readonly ConcurrentDictionary<(Type, string), PropertyInfo> properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();
            readonly object target;
            public Visitor(object target) { this.target = target; }

            object Eval(CriteriaOperator c) => c?.Accept(this);
            static bool True(object v) => v is bool b && b;

            public object Visit(OperandValue theOperand) => theOperand.Value;

            public object Visit(OperandProperty theOperand)
            {
                object current = target;
                foreach (var name in theOperand.PropertyName.Split('.'))
                {
                    if (current == null) return null;
                    var type = current.GetType();
                    var property = properties.GetOrAdd((type, name), k => k.Item1.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(p => p.Name == k.Item2 && p.GetIndexParameters().Length == 0))
                        ?? throw new ArgumentException($"Property '{name}' not found on {type.FullName} (criteria path '{theOperand.PropertyName}').");
                    current = property.GetValue(current, null);
                }
                return current;
            }

            public object Visit(BinaryOperator theOperator)
            {
                var left = Eval(theOperator.LeftOperand);
                var right = Eval(theOperator.RightOperand);
                switch (theOperator.OperatorType)
                {
                    case BinaryOperatorType.Equal: return CriteriaValues.AreEqual(left, right);
                    case BinaryOperatorType.NotEqual: return !CriteriaValues.AreEqual(left, right);
                }
                if (left == null || right == null || !(CriteriaValues.Compare(left, right) is int c)) return false;
                switch (theOperator.OperatorType)
                {
                    case BinaryOperatorType.Greater: return c > 0;
                    case BinaryOperatorType.Less: return c < 0;
                    case BinaryOperatorType.GreaterOrEqual: return c >= 0;
                    default: return c <= 0;
                }
            }

            public object Visit(UnaryOperator theOperator)
            {
                var v = Eval(theOperator.Operand);
                return theOperator.OperatorType == UnaryOperatorType.Not ? !True(v) : v == null || v is DBNull;
            }

            public object Visit(GroupOperator theOperator) => theOperator.OperatorType == GroupOperatorType.And
                ? theOperator.Operands.Where(o => !ReferenceEquals(o, null)).All(o => True(Eval(o)))
                : theOperator.Operands.Where(o => !ReferenceEquals(o, null)).Any(o => True(Eval(o)));

            public object Visit(InOperator theOperator)
            {
                var v = Eval(theOperator.LeftOperand);
                return theOperator.Operands.Any(o => CriteriaValues.AreEqual(v, Eval(o)));
            }

            public object Visit(BetweenOperator theOperator)
            {
                var v = Eval(theOperator.TestExpression);
                return v != null && CriteriaValues.Compare(v, Eval(theOperator.BeginExpression)) >= 0 && CriteriaValues.Compare(v, Eval(theOperator.EndExpression)) <= 0;
            }

            public object Visit(FunctionOperator theOperator)
            {
                var args = theOperator.Operands.Select(Eval).ToArray();
                var custom = CustomFunctionOperatorHelper.Find(theOperator.Name);
                if (custom != null) return custom.Evaluate(args);
                string Text(int i) => args[i] == null ? null : CriteriaValues.ToText(args[i]);
                // Besides functions registered with CustomFunctionOperatorHelper, only these six
                // names are known, and any other name throws InvalidOperationException.
                // DevExpress's evaluator implements many more built-in functions, such as Len,
                // Upper and Iif.
                switch (theOperator.Name.ToLowerInvariant())
                {
                    case "contains": return Text(0) != null && Text(1) != null && Text(0).IndexOf(Text(1), StringComparison.OrdinalIgnoreCase) >= 0;
                    case "startswith": return Text(0) != null && Text(1) != null && Text(0).StartsWith(Text(1), StringComparison.OrdinalIgnoreCase);
                    case "endswith": return Text(0) != null && Text(1) != null && Text(0).EndsWith(Text(1), StringComparison.OrdinalIgnoreCase);
                    case "tostr": return Text(0);
                    case "isnull": return args[0] ?? args[1];
                    case "currentuserid": return CriteriaOperator.CurrentUserIdProvider?.Invoke();
                }
                throw new InvalidOperationException($"Unknown criteria function '{theOperator.Name}'.");
            }
        }
    }

    internal static class CriteriaValues
    {
        public static readonly IComparer<object> Comparer = Comparer<object>.Create((a, b) => Compare(a, b) ?? string.CompareOrdinal(ToText(a), ToText(b)));

        public static string ToText(object v) => v switch
        {
            null => null,
            PersistentBase p => ToText(KeyOf(p)),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };

        static object KeyOf(PersistentBase p) => XPClassInfo.Get(p.GetType()).KeyProperty?.GetValue(p);

        public static bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a is PersistentBase pa && b is PersistentBase pb)
                return ReferenceEquals(a, b) || XPClassInfo.Get(a.GetType()).KeyRoot == XPClassInfo.Get(b.GetType()).KeyRoot && Equals(KeyOf(pa), KeyOf(pb));
            return Compare(a, b) is int c ? c == 0 : a.Equals(b);
        }

        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? b == null ? 0 : -1 : 1;
            if (a is PersistentBase pa && !(b is PersistentBase)) a = KeyOf(pa);
            if (b is PersistentBase pb && !(a is PersistentBase)) b = KeyOf(pb);
            if (a == null || b == null) return Compare(a, b);
            if (a is Enum && !(b is Enum)) return CompareEnum((Enum)a, b);
            if (b is Enum && !(a is Enum)) return -CompareEnum((Enum)b, a);
            if (a is Enum && b is Enum && a.GetType() != b.GetType()) return Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
            if (IsNumber(a) && IsNumber(b))
                return a is double || a is float || b is double || b is float
                    ? Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture))
                    : Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            if (a is Guid || b is Guid)
                return Guid.TryParse(ToText(a), out var ga) && Guid.TryParse(ToText(b), out var gb) ? ga.CompareTo(gb) : (int?)null;
            if ((a is DateTime || b is DateTime) && a is string != b is string)
                return DateTime.TryParse(ToText(a is string ? a : b), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d)
                    ? (a is DateTime da ? da.CompareTo(d) : d.CompareTo((DateTime)b)) : (int?)null;
            if ((a is bool || b is bool) && a is string != b is string)
                return bool.TryParse(ToText(a), out var ba) && bool.TryParse(ToText(b), out var bb) ? ba.CompareTo(bb) : (int?)null;
            if (a is string || b is string) return string.CompareOrdinal(ToText(a), ToText(b));
            if (a.GetType() == b.GetType() && a is IComparable comparable) return comparable.CompareTo(b);
            return a.Equals(b) ? 0 : (int?)null;
        }

        static int? CompareEnum(Enum e, object other)
        {
            if (other is string s)
                return Enum.GetNames(e.GetType()).Contains(s)
                    ? Convert.ToInt64(e).CompareTo(Convert.ToInt64(Enum.Parse(e.GetType(), s)))
                    : string.CompareOrdinal(e.ToString(), s);
            return IsNumber(other) ? Convert.ToInt64(e).CompareTo(Convert.ToInt64(other)) : (int?)null;
        }

        static bool IsNumber(object v)
        {
            var code = Type.GetTypeCode(v.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal && !(v is Enum);
        }
    }
}
