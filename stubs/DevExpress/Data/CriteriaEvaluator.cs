// Stand-in for DevExpress Data (DevExpress.Data.Filtering): computes a criterion against objects in memory
// (property paths, ^. parent references, collection aggregates, functions), and turns simple lambdas into criteria.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    internal static class CriteriaEvaluator
    {
        public static object Evaluate(CriteriaOperator criteria, object target) => Avaliar(criteria, new List<object> { target });

        /// <summary>Evaluates an aggregate (Count(), Sum(x)…) over a set of objects, as Session.Evaluate does.</summary>
        public static object Aggregate(IEnumerable<object> objetos, CriteriaOperator expressao, List<object> contexto = null)
        {
            if (expressao is AggregateOperand agregado && agregado.CollectionProperty == null)
            {
                return Agregar(objetos, agregado.Condition, agregado.AggregateType, agregado.AggregatedExpression, contexto ?? new List<object>());
            }
            var lista = objetos.ToList();
            return lista.Count == 0 ? null : Avaliar(expressao, new List<object> { lista[0] });
        }

        private static object Avaliar(CriteriaOperator op, List<object> pilha)
        {
            switch (op)
            {
                case null:
                    return null;
                case OperandValue valor:
                    return valor.Value;
                case OperandProperty propriedade:
                    return Caminho(propriedade.PropertyName, pilha);
                case GroupOperator grupo:
                    if (grupo.OperatorType == GroupOperatorType.And)
                    {
                        return grupo.Operands.All(o => Verdadeiro(Avaliar(o, pilha)));
                    }
                    return grupo.Operands.Any(o => Verdadeiro(Avaliar(o, pilha)));
                case NullOperator nulo:
                    return Nulo(Avaliar(nulo.Operand, pilha));
                case UnaryOperator unario:
                    object operando = Avaliar(unario.Operand, pilha);
                    return unario.OperatorType switch
                    {
                        UnaryOperatorType.Not => !Verdadeiro(operando),
                        UnaryOperatorType.IsNull => Nulo(operando),
                        UnaryOperatorType.Minus => operando == null ? null : -Convert.ToDecimal(operando, CultureInfo.InvariantCulture),
                        _ => operando
                    };
                case BinaryOperator binario:
                    return Binario(binario.OperatorType, Avaliar(binario.LeftOperand, pilha), Avaliar(binario.RightOperand, pilha));
                case InOperator em:
                    object esquerda = Avaliar(em.LeftOperand, pilha);
                    return em.Operands.Any(o => Igual(esquerda, Avaliar(o, pilha)));
                case BetweenOperator entre:
                    object teste = Avaliar(entre.TestExpression, pilha);
                    return Comparar(teste, Avaliar(entre.BeginExpression, pilha)) >= 0 && Comparar(teste, Avaliar(entre.EndExpression, pilha)) <= 0;
                case FunctionOperator funcao:
                    return Funcao(funcao, pilha);
                case JoinOperand juncao:
                    Type tipo = DevExpress.Persistent.Base.ReflectionHelper.FindType(juncao.JoinTypeName);
                    var sessao = pilha.OfType<DevExpress.Xpo.XPBaseObject>().LastOrDefault()?.Session ?? throw new InvalidOperationException("A join needs a session.");
                    var todos = new DevExpress.Xpo.XPCollection(sessao, tipo).Cast<object>();
                    return Agregar(todos, juncao.Condition, juncao.AggregateType, juncao.AggregatedExpression, pilha);
                case AggregateOperand agregado:
                    if (agregado.CollectionProperty == null)
                    {
                        throw new InvalidOperationException("A top-level aggregate needs a set of objects.");
                    }
                    var colecao = Caminho(agregado.CollectionProperty.PropertyName, pilha) as IEnumerable;
                    return Agregar(colecao?.Cast<object>() ?? Enumerable.Empty<object>(), agregado.Condition, agregado.AggregateType, agregado.AggregatedExpression, pilha);
                default:
                    throw new NotSupportedException(op.GetType().Name);
            }
        }

        private static object Agregar(IEnumerable<object> itens, CriteriaOperator condicao, Aggregate tipo, CriteriaOperator expressao, List<object> pilha)
        {
            List<object> Com(object item) => new List<object>(pilha) { item };
            var filtrados = itens.Where(i => ReferenceEquals(condicao, null) || Verdadeiro(Avaliar(condicao, Com(i)))).ToList();
            IEnumerable<object> Valores() => filtrados.Select(i => Avaliar(expressao, Com(i))).Where(v => v != null);
            switch (tipo)
            {
                case Filtering.Aggregate.Exists: return filtrados.Count > 0;
                case Filtering.Aggregate.Count: return filtrados.Count;
                case Filtering.Aggregate.Single: return filtrados.Count == 1 ? (ReferenceEquals(expressao, null) ? filtrados[0] : Avaliar(expressao, Com(filtrados[0]))) : null;
                case Filtering.Aggregate.Sum: return Valores().Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).Sum();
                case Filtering.Aggregate.Avg:
                    var medias = Valores().Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
                    return medias.Count == 0 ? null : medias.Average();
                case Filtering.Aggregate.Max: return Valores().OrderByDescending(v => v, Comparer<object>.Create(Comparar)).FirstOrDefault();
                default: return Valores().OrderBy(v => v, Comparer<object>.Create(Comparar)).FirstOrDefault();
            }
        }

        private static object Caminho(string caminho, List<object> pilha)
        {
            int nivel = pilha.Count - 1;
            string resto = caminho;
            while (resto.StartsWith("^", StringComparison.Ordinal))
            {
                nivel--;
                resto = resto.Substring(1).TrimStart('.');
            }
            if (nivel < 0)
            {
                return null;
            }
            object atual = pilha[nivel];
            if (resto.Length == 0 || resto.Equals("This", StringComparison.OrdinalIgnoreCase))
            {
                return atual;
            }
            foreach (string parte in resto.Split('.'))
            {
                if (atual == null)
                {
                    return null;
                }
                if (parte.Equals("This", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                atual = Membro(atual, parte);
            }
            return atual;
        }

        public static object Membro(object alvo, string nome)
        {
            PropertyInfo p = alvo.GetType().GetProperty(nome, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                ?? alvo.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == nome);
            if (p != null)
            {
                return p.GetValue(alvo, null);
            }
            FieldInfo f = alvo.GetType().GetField(nome, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null)
            {
                return f.GetValue(alvo);
            }
            throw new InvalidOperationException($"'{nome}' is not a member of {alvo.GetType().FullName}.");
        }

        public static bool Verdadeiro(object valor) => valor switch
        {
            null => false,
            bool b => b,
            string s => bool.TryParse(s, out bool r) && r,
            IConvertible c => Convert.ToDecimal(c, CultureInfo.InvariantCulture) != 0,
            _ => true
        };

        private static bool Nulo(object valor) => valor == null || valor is DBNull;

        private static object Binario(BinaryOperatorType tipo, object a, object b)
        {
            switch (tipo)
            {
                case BinaryOperatorType.Equal: return Igual(a, b);
                case BinaryOperatorType.NotEqual: return !Igual(a, b);
                case BinaryOperatorType.Less: return a != null && b != null && Comparar(a, b) < 0;
                case BinaryOperatorType.LessOrEqual: return a != null && b != null && Comparar(a, b) <= 0;
                case BinaryOperatorType.Greater: return a != null && b != null && Comparar(a, b) > 0;
                case BinaryOperatorType.GreaterOrEqual: return a != null && b != null && Comparar(a, b) >= 0;
                case BinaryOperatorType.Like:
                    if (a == null || b == null)
                    {
                        return false;
                    }
                    string padrao = "^" + Regex.Escape(b.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(a.ToString(), padrao, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            if (a == null || b == null)
            {
                return null;
            }
            if (tipo == BinaryOperatorType.Plus && (a is string || b is string))
            {
                return a.ToString() + b;
            }
            if (a is DateTime da && b is DateTime db && tipo == BinaryOperatorType.Minus)
            {
                return da - db;
            }
            if (a is DateTime dt && b is TimeSpan ts)
            {
                return tipo == BinaryOperatorType.Plus ? dt + ts : dt - ts;
            }
            decimal x = Convert.ToDecimal(Numerico(a), CultureInfo.InvariantCulture);
            decimal y = Convert.ToDecimal(Numerico(b), CultureInfo.InvariantCulture);
            decimal r = tipo switch
            {
                BinaryOperatorType.Plus => x + y,
                BinaryOperatorType.Minus => x - y,
                BinaryOperatorType.Multiply => x * y,
                BinaryOperatorType.Divide => y == 0 ? 0 : x / y,
                BinaryOperatorType.Modulo => y == 0 ? 0 : x % y,
                BinaryOperatorType.BitwiseAnd => (long)x & (long)y,
                BinaryOperatorType.BitwiseOr => (long)x | (long)y,
                _ => (long)x ^ (long)y
            };
            // When both operands are integers or enums, the result is cast to int here, even for
            // two longs, while DevExpress keeps the promoted .NET type. Any other numeric result
            // stays decimal here, where DevExpress gives a double for double operands.
            return (a is int or long or short or byte || a.GetType().IsEnum) && (b is int or long or short or byte || b.GetType().IsEnum) && tipo != BinaryOperatorType.Divide ? (object)(int)r : r;
        }

        private static object Numerico(object v) => v.GetType().IsEnum ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : v is bool b ? (b ? 1 : 0) : v;

        /// <summary>Values for comparison: persistent objects by their key, enums by their number, Guids and their text alike.</summary>
        private static object Normalizar(object v)
        {
            switch (v)
            {
                case null:
                case DBNull:
                    return null;
                case DevExpress.Xpo.XPBaseObject xp:
                    return Normalizar(xp.ClassInfo.KeyProperty?.GetValue(xp) ?? xp);
                case Guid g:
                    return g.ToString("D");
                case Enum e:
                    return Convert.ToDecimal(e, CultureInfo.InvariantCulture);
                case bool:
                case string:
                case DateTime:
                case TimeSpan:
                    return v;
                case TimeOnly t:
                    return t.Ticks;
                case IConvertible c when v.GetType().IsPrimitive || v is decimal:
                    return Convert.ToDecimal(c, CultureInfo.InvariantCulture);
                default:
                    return v;
            }
        }

        public static bool Igual(object a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            object x = Normalizar(a);
            object y = Normalizar(b);
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            if (x is string sx && y is string sy)
            {
                return Guid.TryParse(sx, out Guid gx) && Guid.TryParse(sy, out Guid gy) ? gx == gy : sx == sy;
            }
            if (x is decimal && y is string s && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal ds))
            {
                return (decimal)x == ds;
            }
            if (x is bool bx && y is string sb2)
            {
                return bool.TryParse(sb2, out bool by) && bx == by;
            }
            if (y is bool && x is string)
            {
                return Igual(b, a);
            }
            if (a.GetType().IsEnum && b is string se)
            {
                return string.Equals(a.ToString(), se, StringComparison.OrdinalIgnoreCase);
            }
            if (b.GetType().IsEnum && a is string)
            {
                return Igual(b, a);
            }
            return x.Equals(y);
        }

        public static int Comparar(object a, object b)
        {
            object x = Normalizar(a);
            object y = Normalizar(b);
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            if (x is string sx)
            {
                return string.Compare(sx, y.ToString(), StringComparison.CurrentCulture);
            }
            if (x is decimal dx && y is not DateTime && y is not TimeSpan)
            {
                return dx.CompareTo(Convert.ToDecimal(y is bool yb ? (yb ? 1 : 0) : y, CultureInfo.InvariantCulture));
            }
            if (x is bool bx)
            {
                return bx.CompareTo(Convert.ToBoolean(y, CultureInfo.InvariantCulture));
            }
            return x is IComparable c ? c.CompareTo(y) : 0;
        }

        private static object Funcao(FunctionOperator f, List<object> pilha)
        {
            if (f.OperatorType == FunctionOperatorType.Iif)
            {
                for (int i = 0; i + 1 < f.Operands.Count; i += 2)
                {
                    if (Verdadeiro(Avaliar(f.Operands[i], pilha)))
                    {
                        return Avaliar(f.Operands[i + 1], pilha);
                    }
                }
                return f.Operands.Count % 2 == 1 ? Avaliar(f.Operands[f.Operands.Count - 1], pilha) : null;
            }
            if (f.OperatorType == FunctionOperatorType.Custom)
            {
                string nome = ((OperandValue)f.Operands[0]).Value as string;
                var argumentos = f.Operands.Skip(1).Select(o => Avaliar(o, pilha)).ToList();
                if (string.Equals(nome, "IsNewObject", StringComparison.OrdinalIgnoreCase))
                {
                    return argumentos.FirstOrDefault() is DevExpress.Xpo.XPBaseObject xp && (xp.Session == null || xp.Session.IsNewObject(xp));
                }
                // Any custom function other than IsNewObject throws here. DevExpress instead
                // evaluates every function registered with
                // CriteriaOperator.RegisterCustomFunction.
                throw new NotSupportedException($"Criteria function {nome}");
            }
            var args = f.Operands.Select(o => Avaliar(o, pilha)).ToList();
            object A(int i) => i < args.Count ? args[i] : null;
            string S(int i) => A(i)?.ToString();
            DateTime D(int i) => Convert.ToDateTime(A(i), CultureInfo.InvariantCulture);
            double N(int i) => Convert.ToDouble(Numerico(A(i)), CultureInfo.InvariantCulture);
            switch (f.OperatorType)
            {
                case FunctionOperatorType.IsNull: return args.Count == 1 ? Nulo(A(0)) : A(0) ?? A(1);
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(S(0));
                case FunctionOperatorType.Trim: return S(0)?.Trim();
                case FunctionOperatorType.Len: return S(0)?.Length;
                case FunctionOperatorType.Upper: return S(0)?.ToUpper();
                case FunctionOperatorType.Lower: return S(0)?.ToLower();
                case FunctionOperatorType.Concat: return string.Concat(args.Select(a => a?.ToString()));
                case FunctionOperatorType.ToStr: return S(0);
                case FunctionOperatorType.Substring: return args.Count > 2 ? S(0)?.Substring(Convert.ToInt32(A(1)), Convert.ToInt32(A(2))) : S(0)?.Substring(Convert.ToInt32(A(1)));
                case FunctionOperatorType.Contains: return S(0)?.IndexOf(S(1) ?? "", StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FunctionOperatorType.StartsWith: return S(0)?.StartsWith(S(1) ?? "", StringComparison.CurrentCultureIgnoreCase) ?? false;
                case FunctionOperatorType.EndsWith: return S(0)?.EndsWith(S(1) ?? "", StringComparison.CurrentCultureIgnoreCase) ?? false;
                case FunctionOperatorType.CharIndex: return S(1)?.IndexOf(S(0) ?? "", StringComparison.Ordinal) ?? -1;
                case FunctionOperatorType.Replace: return S(0)?.Replace(S(1), S(2));
                case FunctionOperatorType.Now: return DateTime.Now;
                case FunctionOperatorType.Today:
                case FunctionOperatorType.LocalDateTimeToday: return DateTime.Today;
                case FunctionOperatorType.GetDate: return A(0) == null ? null : D(0).Date;
                case FunctionOperatorType.GetYear: return A(0) == null ? null : D(0).Year;
                case FunctionOperatorType.GetMonth: return A(0) == null ? null : D(0).Month;
                case FunctionOperatorType.GetDay: return A(0) == null ? null : D(0).Day;
                case FunctionOperatorType.GetHour: return A(0) == null ? null : D(0).Hour;
                case FunctionOperatorType.GetMinute: return A(0) == null ? null : D(0).Minute;
                case FunctionOperatorType.GetDayOfWeek: return A(0) == null ? null : (int)D(0).DayOfWeek;
                case FunctionOperatorType.GetDayOfYear: return A(0) == null ? null : D(0).DayOfYear;
                case FunctionOperatorType.GetTimeOfDay: return A(0) == null ? null : D(0).TimeOfDay.Ticks;
                case FunctionOperatorType.AddDays: return A(0) == null ? null : D(0).AddDays(N(1));
                case FunctionOperatorType.AddMonths: return A(0) == null ? null : D(0).AddMonths((int)N(1));
                case FunctionOperatorType.AddYears: return A(0) == null ? null : D(0).AddYears((int)N(1));
                case FunctionOperatorType.AddHours: return A(0) == null ? null : D(0).AddHours(N(1));
                case FunctionOperatorType.AddMinutes: return A(0) == null ? null : D(0).AddMinutes(N(1));
                case FunctionOperatorType.DateDiffDay: return A(0) == null || A(1) == null ? null : (int)(D(1).Date - D(0).Date).TotalDays;
                case FunctionOperatorType.Abs: return Math.Abs(Convert.ToDecimal(Numerico(A(0)), CultureInfo.InvariantCulture));
                case FunctionOperatorType.Round: return Math.Round(Convert.ToDecimal(Numerico(A(0)), CultureInfo.InvariantCulture), args.Count > 1 ? Convert.ToInt32(A(1)) : 0);
                case FunctionOperatorType.Floor: return Math.Floor(Convert.ToDecimal(Numerico(A(0)), CultureInfo.InvariantCulture));
                case FunctionOperatorType.Ceiling: return Math.Ceiling(Convert.ToDecimal(Numerico(A(0)), CultureInfo.InvariantCulture));
                case FunctionOperatorType.ToInt: return Convert.ToInt32(Numerico(A(0)), CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToDouble: return N(0);
                case FunctionOperatorType.ToDecimal: return Convert.ToDecimal(Numerico(A(0)), CultureInfo.InvariantCulture);
                // Function kinds not handled above, such as InRange, IsThisMonth or
                // IsOutlookIntervalToday, throw here, although DevExpress evaluates them.
                default: throw new NotSupportedException($"Criteria function {f.OperatorType}");
            }
        }
    }

    internal static class LambdaCriteria
    {
        public static CriteriaOperator Converter(Expression corpo)
        {
            switch (corpo)
            {
                case MemberExpression membro when membro.Expression is ParameterExpression || membro.Expression is MemberExpression:
                    return new OperandProperty(Caminho(membro));
                case ConstantExpression constante:
                    return new OperandValue(constante.Value);
                case UnaryExpression { NodeType: ExpressionType.Not } nao:
                    return new NotOperator(Converter(nao.Operand));
                case UnaryExpression { NodeType: ExpressionType.Convert } conversao:
                    return Converter(conversao.Operand);
                case BinaryExpression binario:
                    CriteriaOperator a = Converter(binario.Left);
                    CriteriaOperator b = Converter(binario.Right);
                    return binario.NodeType switch
                    {
                        ExpressionType.AndAlso => new GroupOperator(GroupOperatorType.And, a, b),
                        ExpressionType.OrElse => new GroupOperator(GroupOperatorType.Or, a, b),
                        ExpressionType.Equal => new BinaryOperator(a, b, BinaryOperatorType.Equal),
                        ExpressionType.NotEqual => new BinaryOperator(a, b, BinaryOperatorType.NotEqual),
                        ExpressionType.LessThan => new BinaryOperator(a, b, BinaryOperatorType.Less),
                        ExpressionType.LessThanOrEqual => new BinaryOperator(a, b, BinaryOperatorType.LessOrEqual),
                        ExpressionType.GreaterThan => new BinaryOperator(a, b, BinaryOperatorType.Greater),
                        ExpressionType.GreaterThanOrEqual => new BinaryOperator(a, b, BinaryOperatorType.GreaterOrEqual),
                        _ => throw new NotSupportedException(binario.NodeType.ToString())
                    };
                default:
                    // Any other expression, method calls included, is compiled and run once as a
                    // constant. So a call that reads the lambda's parameter, such as
                    // x.Name.StartsWith("A"), fails to compile here, while DevExpress FromLambda
                    // turns such calls into function criteria.
                    return new OperandValue(Expression.Lambda(corpo).Compile().DynamicInvoke());
            }
        }

        private static string Caminho(MemberExpression membro) => membro.Expression is MemberExpression pai ? Caminho(pai) + "." + membro.Member.Name : membro.Member.Name;
    }
}
