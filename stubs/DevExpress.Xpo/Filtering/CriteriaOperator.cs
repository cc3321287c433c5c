// Stand-in for the DevExpress criteria object model (DevExpress.Data.Filtering) (plain replacement, see README).
// Visitors: there is ONE interface, ICriteriaVisitor<T>, with a Visit overload for every operator class including
// OperandProperty; OperandParameter and ConstantValue are OperandValues and reach Visit(OperandValue).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    public interface ICriteriaVisitor<T>
    {
        T Visit(BinaryOperator theOperator);
        T Visit(UnaryOperator theOperator);
        T Visit(GroupOperator theOperator);
        T Visit(InOperator theOperator);
        T Visit(BetweenOperator theOperator);
        T Visit(FunctionOperator theOperator);
        T Visit(OperandValue theOperand);
        T Visit(OperandProperty theOperand);
    }

    public abstract class CriteriaOperator
    {
        public static Func<object> CurrentUserIdProvider { get; set; }

        public abstract T Accept<T>(ICriteriaVisitor<T> visitor);

        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            string.IsNullOrWhiteSpace(criteria) ? null : new CriteriaParser(criteria, parameters).ParseAll();

        public static CriteriaOperator And(params CriteriaOperator[] operands) => Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Combine(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => Combine(GroupOperatorType.Or, operands);
        public static string ToString(CriteriaOperator criteria) => criteria?.ToString();

        static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = operands.Where(o => !ReferenceEquals(o, null)).ToList();
            return list.Count == 0 ? null : list.Count == 1 ? list[0] : new GroupOperator(type, list);
        }

        internal static string Sub(CriteriaOperator c) => c is GroupOperator ? "(" + c + ")" : c?.ToString() ?? "Null";
    }

    /// <summary>
    /// Only the six comparisons exist in this stub, while DevExpress's BinaryOperatorType also has
    /// arithmetic and bitwise members such as Plus, Minus, Multiply, Divide, Modulo and BitwiseAnd.
    /// </summary>
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual }
    /// <summary>
    /// Only Not and IsNull exist here, while DevExpress's UnaryOperatorType also has Minus, Plus
    /// and BitwiseNot.
    /// </summary>
    public enum UnaryOperatorType { Not, IsNull }
    public enum GroupOperatorType { And, Or }

    public class BinaryOperator : CriteriaOperator
    {
        static readonly string[] texts = { "=", "<>", ">", "<", "<=", ">=" };
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => $"{Sub(LeftOperand)} {texts[(int)OperatorType]} {Sub(RightOperand)}";
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperator(UnaryOperatorType type, string propertyName) : this(type, new OperandProperty(propertyName)) { }
        public CriteriaOperator Operand { get; set; }
        public UnaryOperatorType OperatorType { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        /// <summary>
        /// IsNull prints in function form, IsNull([X]), which this stub's parser reads back as the
        /// same UnaryOperator, whereas DevExpress prints it as [X] Is Null.
        /// </summary>
        public override string ToString() => OperatorType == UnaryOperatorType.Not ? $"Not ({Operand})" : $"IsNull({Operand})";
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) { OperatorType = type; Operands = operands.ToList(); }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperatorType OperatorType { get; set; }
        /// <summary>
        /// Operands is a plain List in this stub, whereas DevExpress exposes a
        /// CriteriaOperatorCollection here and on InOperator and FunctionOperator.
        /// </summary>
        public List<CriteriaOperator> Operands { get; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands.Select(Sub));
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands) { LeftOperand = leftOperand; Operands = operands.ToList(); }
        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => v as CriteriaOperator ?? new OperandValue(v))) { }
        public CriteriaOperator LeftOperand { get; set; }
        public List<CriteriaOperator> Operands { get; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => $"{Sub(LeftOperand)} In ({string.Join(", ", Operands.Select(Sub))})";
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }
        public BetweenOperator(string propertyName, object begin, object end)
            : this(new OperandProperty(propertyName), new OperandValue(begin), new OperandValue(end)) { }
        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => $"{Sub(TestExpression)} Between({BeginExpression}, {EndExpression})";
    }

    /// <summary>
    /// A function is identified only by its Name string in this stub. DevExpress's FunctionOperator
    /// instead carries a FunctionOperatorType, and functions called by name use the Custom type
    /// with the name as the first operand.
    /// </summary>
    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(string name, IEnumerable<CriteriaOperator> operands) { Name = name; Operands = operands.ToList(); }
        public FunctionOperator(string name, params CriteriaOperator[] operands) : this(name, (IEnumerable<CriteriaOperator>)operands) { }
        public string Name { get; set; }
        public List<CriteriaOperator> Operands { get; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => $"{Name}({string.Join(", ", Operands.Select(o => o?.ToString() ?? "Null"))})";
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public OperandValue() { }
        public object Value { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
        public override string ToString() => Literal(Value);

        internal static string Literal(object v) => v switch
        {
            null => "Null",
            string s => "'" + s.Replace("'", "''") + "'",
            bool b => b ? "True" : "False",
            Guid g => "{" + g + "}",
            DateTime d => "#" + d.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "#",
            Enum e => EnumProcessingHelper.Find(e.GetType().FullName) != null ? $"##Enum#{e.GetType().FullName},{e}#" : "'" + e + "'",
            PersistentBase p => Literal(p.Session.GetKeyValue(p)),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Literal(v.ToString())
        };
    }

    public class ConstantValue : OperandValue
    {
        public ConstantValue(object value) : base(value) { }
    }

    public class OperandParameter : OperandValue
    {
        public OperandParameter(string parameterName, object value) : base(value) { ParameterName = parameterName; }
        public string ParameterName { get; set; }
    }

    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    public static class CustomFunctionOperatorHelper
    {
        static readonly ConcurrentDictionary<string, ICustomFunctionOperator> functions = new ConcurrentDictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);
        public static void Register(ICustomFunctionOperator customFunction) => functions[customFunction.Name] = customFunction;
        internal static ICustomFunctionOperator Find(string name) => functions.TryGetValue(name, out var f) ? f : null;
    }

    public static class EnumProcessingHelper
    {
        static readonly ConcurrentDictionary<string, Type> enums = new ConcurrentDictionary<string, Type>();

        public static void RegisterEnum(Type enumType) => enums[enumType.FullName] = enumType;

        public static void RegisterEnums(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types.Where(t => t.IsEnum)) RegisterEnum(t);
        }

        internal static Type Find(string fullName) => enums.TryGetValue(fullName, out var t) ? t : null;
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
    }
}
