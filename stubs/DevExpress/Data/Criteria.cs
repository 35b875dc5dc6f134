// Stand-in for DevExpress Data (DevExpress.Data.Filtering): the criteria language's object tree, written from the project's callers.
using System.Collections;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Parse(string criteria, params object[] parameters) => CriteriaParser.Parse(criteria, parameters);

        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.And, operands.ToArray());
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.Or, operands.ToArray());
        public static string ToString(CriteriaOperator criteria) => ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        public static bool CriterionEquals(CriteriaOperator a, CriteriaOperator b) => ToString(a) == ToString(b);

        public static CriteriaOperator FromLambda<T>(System.Linq.Expressions.Expression<Func<T, bool>> expression) => LambdaCriteria.Converter(expression.Body);

        /// <summary>Computes this criterion against one object (its properties, the parent chain and collections).</summary>
        public object Evaluate(object target) => CriteriaEvaluator.Evaluate(this, target);

        public abstract override string ToString();

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => And(left, right);
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => Or(left, right);
        public static CriteriaOperator operator !(CriteriaOperator operand) => new NotOperator(operand);
    }

    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }
    public enum GroupOperatorType { And, Or }
    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }
    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single }

    /// <summary>
    /// Lists only some of the function kinds. DevExpress also has others, such as GetSecond and
    /// AddSeconds, that are missing from this enum.
    /// </summary>
    public enum FunctionOperatorType
    {
        None, Custom, CustomNonDeterministic, Iif, IsNull, IsNullOrEmpty, Trim, Len, Substring, Upper, Lower, Concat, Contains, StartsWith, EndsWith, ToStr,
        GetDate, GetYear, GetMonth, GetDay, GetHour, GetMinute, GetDayOfWeek, GetDayOfYear, GetTimeOfDay, Now, Today, LocalDateTimeToday,
        AddDays, AddMonths, AddYears, AddHours, AddMinutes, DateDiffDay, Abs, Round, Floor, Ceiling, ToInt, ToDouble, ToDecimal, CharIndex, Replace,
        IsOutlookIntervalToday, IsThisMonth, IsThisYear, InRange
    }

    public class OperandProperty(string propertyName) : CriteriaOperator
    {
        public string PropertyName { get; } = propertyName;
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue(object value) : CriteriaOperator
    {
        public OperandValue() : this(null) { }
        public object Value { get; set; } = value;
        public override string ToString() => CriteriaText.Literal(Value);
    }

    public class ConstantValue(object value) : OperandValue(value) { }

    public class OperandParameter(string parameterName, object value) : OperandValue(value)
    {
        public string ParameterName { get; } = parameterName;
    }

    public class BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type) : CriteriaOperator
    {
        public BinaryOperator(string propertyName, object value) : this(new OperandProperty(propertyName), new OperandValue(value), BinaryOperatorType.Equal) { }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type) : this(new OperandProperty(propertyName), new OperandValue(value), type) { }
        public CriteriaOperator LeftOperand { get; } = leftOperand;
        public CriteriaOperator RightOperand { get; } = rightOperand;
        public BinaryOperatorType OperatorType { get; } = type;
        public override string ToString() => $"{CriteriaText.Grouped(LeftOperand)} {CriteriaText.Symbol(OperatorType)} {CriteriaText.Grouped(RightOperand)}";
    }

    public class UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType type, string propertyName) : this(type, new OperandProperty(propertyName)) { }
        public UnaryOperatorType OperatorType { get; } = type;
        public CriteriaOperator Operand { get; } = operand;
        public override string ToString() => OperatorType switch
        {
            UnaryOperatorType.IsNull => $"{CriteriaText.Grouped(Operand)} Is Null",
            UnaryOperatorType.Not => $"Not {CriteriaText.Grouped(Operand)}",
            UnaryOperatorType.Minus => $"-{CriteriaText.Grouped(Operand)}",
            UnaryOperatorType.BitwiseNot => $"~{CriteriaText.Grouped(Operand)}",
            _ => $"+{CriteriaText.Grouped(Operand)}"
        };
    }

    public class NotOperator(CriteriaOperator operand) : UnaryOperator(UnaryOperatorType.Not, operand) { }
    public class NullOperator(CriteriaOperator operand) : UnaryOperator(UnaryOperatorType.IsNull, operand)
    {
        public NullOperator(string propertyName) : this(new OperandProperty(propertyName)) { }
    }

    public class GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperatorType OperatorType { get; } = type;
        public List<CriteriaOperator> Operands { get; } = operands.Where(o => !ReferenceEquals(o, null)).ToList();

        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var validos = operands.Where(o => !ReferenceEquals(o, null)).ToList();
            return validos.Count switch { 0 => null, 1 => validos[0], _ => new GroupOperator(type, validos) };
        }

        public override string ToString() => string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands.Select(CriteriaText.Grouped));
    }

    public class InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands) : CriteriaOperator
    {
        public InOperator(string propertyName, IEnumerable values) : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => v as CriteriaOperator ?? new OperandValue(v))) { }
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands) : this(leftOperand, (IEnumerable<CriteriaOperator>)operands) { }
        public CriteriaOperator LeftOperand { get; } = leftOperand;
        public List<CriteriaOperator> Operands { get; } = operands.ToList();
        public override string ToString() => $"{CriteriaText.Grouped(LeftOperand)} In ({string.Join(", ", Operands.Select(o => o.ToString()))})";
    }

    public class BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression) : CriteriaOperator
    {
        public CriteriaOperator TestExpression { get; } = testExpression;
        public CriteriaOperator BeginExpression { get; } = beginExpression;
        public CriteriaOperator EndExpression { get; } = endExpression;
        public override string ToString() => $"{CriteriaText.Grouped(TestExpression)} Between({BeginExpression}, {EndExpression})";
    }

    public class FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands) : CriteriaOperator
    {
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands) : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands)) { }
        public FunctionOperatorType OperatorType { get; } = type;
        public List<CriteriaOperator> Operands { get; } = operands.ToList();
        public override string ToString() => OperatorType == FunctionOperatorType.Custom
            ? $"{((OperandValue)Operands[0]).Value}({string.Join(", ", Operands.Skip(1).Select(o => o.ToString()))})"
            : $"{OperatorType}({string.Join(", ", Operands.Select(o => o.ToString()))})";
    }

    public class AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition) : CriteriaOperator
    {
        public OperandProperty CollectionProperty { get; } = collectionProperty;
        public CriteriaOperator AggregatedExpression { get; } = aggregatedExpression;
        public Aggregate AggregateType { get; } = type;
        public CriteriaOperator Condition { get; } = condition;
        public override string ToString()
        {
            string condicao = ReferenceEquals(Condition, null) ? "" : $"[{Condition}]";
            string expressao = ReferenceEquals(AggregatedExpression, null) ? "" : AggregatedExpression.ToString();
            return $"{CollectionProperty}{condicao}.{AggregateType}({expressao})";
        }
    }

    public class JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type = Aggregate.Exists, CriteriaOperator aggregatedExpression = null) : CriteriaOperator
    {
        public string JoinTypeName { get; } = joinTypeName;
        public CriteriaOperator Condition { get; } = condition;
        public Aggregate AggregateType { get; } = type;
        public CriteriaOperator AggregatedExpression { get; } = aggregatedExpression;
        public override string ToString() => $"[<{JoinTypeName}>][{Condition}].{AggregateType}({AggregatedExpression})";
    }

    public class ContainsOperator(OperandProperty collectionProperty, CriteriaOperator condition) : AggregateOperand(collectionProperty, null, Aggregate.Exists, condition)
    {
        public ContainsOperator(string collectionProperty, CriteriaOperator condition) : this(new OperandProperty(collectionProperty), condition) { }
    }

    internal static class CriteriaText
    {
        public static string Grouped(CriteriaOperator op) => op switch
        {
            null => "null",
            GroupOperator or BinaryOperator or BetweenOperator or InOperator => "(" + op + ")",
            _ => op.ToString()
        };

        public static string Symbol(BinaryOperatorType type) => type switch
        {
            BinaryOperatorType.Equal => "=", BinaryOperatorType.NotEqual => "<>", BinaryOperatorType.Greater => ">", BinaryOperatorType.Less => "<",
            BinaryOperatorType.LessOrEqual => "<=", BinaryOperatorType.GreaterOrEqual => ">=", BinaryOperatorType.Like => "Like",
            BinaryOperatorType.BitwiseAnd => "&", BinaryOperatorType.BitwiseOr => "|", BinaryOperatorType.BitwiseXor => "^", BinaryOperatorType.Divide => "/",
            BinaryOperatorType.Modulo => "%", BinaryOperatorType.Multiply => "*", BinaryOperatorType.Plus => "+", _ => "-"
        };

        public static string Literal(object value) => value switch
        {
            null => "null",
            string s => "'" + s.Replace("'", "''") + "'",
            bool b => b ? "True" : "False",
            DateTime d => "#" + d.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "#",
            Guid g => "{" + g + "}",
            Enum e => "'" + e + "'",
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => "?"
        };
    }
}
