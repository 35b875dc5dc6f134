// Stand-in for DevExpress XAF validation (DevExpress.Persistent.Validation.RuleSet): checks an object against the rule
// attributes of its class and members and the registered code rules, in a context (Save, Delete); the application runs
// it when an object space commits, as XAF's validation module does.
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Validation;

namespace DevExpress.Persistent.Validation
{
    public class RuleSet : IValidator
    {
        public event EventHandler<ValidationCompletedEventArgs> ValidationCompleted;

        public RuleSetValidationResult ValidateTarget(IObjectSpace objectSpace, object target, string context)
        {
            var resultado = new RuleSetValidationResult();
            Type tipo = target.GetType();
            foreach (var (id, ctx, criterioAlvo, mensagem, valido) in Regras(objectSpace, target, tipo))
            {
                if (!Contextos(ctx).Contains(context))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(criterioAlvo) && !CriteriaEvaluator.Verdadeiro(CriteriaOperator.Parse(criterioAlvo).Evaluate(target)))
                {
                    continue;
                }
                bool ok = valido(out string erro);
                resultado.Results.Add(new RuleSetValidationResultItem(new RegraNomeada(id), target, context, ok ? ValidationState.Valid : ValidationState.Invalid, ok ? null : mensagem ?? erro));
            }
            foreach (var (regra, propriedades) in ValidationRulesRegistrator.Rules)
            {
                var instancia = (RuleBase)Activator.CreateInstance(regra);
                if (instancia.Properties.TargetType?.IsInstanceOfType(target) == true && Contextos(instancia.Properties.TargetContextIDs).Contains(context))
                {
                    bool ok = instancia.Validate(target, out string erro);
                    resultado.Results.Add(new RuleSetValidationResultItem(instancia, target, context, ok ? ValidationState.Valid : ValidationState.Invalid, erro));
                }
            }
            ValidationCompleted?.Invoke(this, new ValidationCompletedEventArgs(resultado));
            return resultado;
        }

        /// <summary>Validates and throws a ValidationException with the rules' messages when any fails.</summary>
        public void ValidateOrThrow(IObjectSpace objectSpace, object target, string context)
        {
            RuleSetValidationResult resultado = ValidateTarget(objectSpace, target, context);
            if (resultado.State == ValidationState.Invalid)
            {
                throw new ValidationException(resultado.GetFormattedErrorMessage(), resultado);
            }
        }

        private static string[] Contextos(string ids) => (ids ?? DefaultContexts.Save).Split(';', ',').Select(s => s.Trim()).ToArray();

        private sealed class RegraNomeada(string id) : IRule
        {
            public string Id { get; } = id;
            public IRuleBaseProperties Properties { get; } = new RuleBaseProperties { Id = id };
            public ICollection<string> UsedProperties { get; } = new List<string>();
            public bool Validate(object target, out string errorMessageTemplate) { errorMessageTemplate = null; return true; }
        }

        private delegate bool Checagem(out string erro);

        private static IEnumerable<(string Id, string Contexto, string CriterioAlvo, string Mensagem, Checagem Valido)> Regras(IObjectSpace os, object alvo, Type tipo)
        {
            foreach (PropertyInfo p in tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                foreach (RuleBaseAttribute a in p.GetCustomAttributes<RuleBaseAttribute>(true))
                {
                    string id = a.Id ?? $"{tipo.Name}.{p.Name}.{a.GetType().Name}";
                    string nome = p.GetCustomAttribute<DevExpress.ExpressApp.DC.XafDisplayNameAttribute>(true)?.DisplayName ?? p.Name;
                    object valor() => p.GetValue(alvo, null);
                    switch (a)
                    {
                        case RuleRequiredFieldAttribute:
                            yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, $"\"{nome}\" deve ser preenchido."), (out string e) => { e = null; return !Vazio(valor()); });
                            break;
                        case RuleRegularExpressionAttribute r:
                            yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, $"\"{nome}\" não está no formato esperado."), (out string e) => { e = null; return Vazio(valor()) || Regex.IsMatch(valor().ToString(), r.Pattern); });
                            break;
                        case RuleFromBoolPropertyAttribute:
                            yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, $"\"{nome}\" não é válido."), (out string e) => { e = null; return valor() is true; });
                            break;
                        case RuleUniqueValueAttribute:
                            yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, $"\"{nome}\" deve ser único."), (out string e) =>
                            {
                                e = null;
                                object v = valor();
                                if (Vazio(v) && a.SkipNullOrEmptyValues) return true;
                                CriteriaOperator filtro = CriteriaOperator.And(new BinaryOperator(p.Name, v), CriteriaOperator.Parse(a.TargetCriteria));
                                return !os.GetObjects(tipo, filtro).Cast<object>().Any(o => !ReferenceEquals(o, alvo));
                            });
                            break;
                        case RuleValueComparisonAttribute c:
                            yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, $"\"{nome}\" não é válido."), (out string e) =>
                            {
                                e = null;
                                object direito = c.Mode == ParametersMode.Expression ? CriteriaOperator.Parse(c.RightOperand.ToString()).Evaluate(alvo) : c.RightOperand;
                                int cmp = CriteriaEvaluator.Comparar(valor(), direito);
                                return c.OperatorType switch
                                {
                                    ValueComparisonType.Equals => cmp == 0, ValueComparisonType.NotEquals => cmp != 0,
                                    ValueComparisonType.GreaterThan => cmp > 0, ValueComparisonType.GreaterThanOrEqual => cmp >= 0,
                                    ValueComparisonType.LessThan => cmp < 0, _ => cmp <= 0
                                };
                            });
                            break;
                    }
                }
            }
            foreach (RuleBaseAttribute a in tipo.GetCustomAttributes<RuleBaseAttribute>(true))
            {
                string id = a.Id ?? $"{tipo.Name}.{a.GetType().Name}";
                switch (a)
                {
                    case RuleCriteriaAttribute c:
                        yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, "O registro não atende à regra " + id + "."), (out string e) => { e = null; return CriteriaEvaluator.Verdadeiro(CriteriaOperator.Parse(c.Criteria).Evaluate(alvo)); });
                        break;
                    case RuleObjectExistsAttribute o:
                        yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, "A regra " + id + " não foi atendida."), (out string e) =>
                        {
                            e = null;
                            // This stub searches only the objects of the target's own class and
                            // leaves the target itself out of the search, while XAF's
                            // RuleObjectExists rule searches the type named by the attribute's
                            // LooksFor property.
                            bool existe = os.GetObjects(tipo, CriteriaOperator.Parse(o.Criteria)).Cast<object>().Any(x => !ReferenceEquals(x, alvo));
                            return o.InvertResult ? !existe : existe;
                        });
                        break;
                    case RuleCombinationOfPropertiesIsUniqueAttribute u:
                        yield return (id, a.TargetContextIDs, a.TargetCriteria, Mensagem(a, "Já existe um registro com estes valores."), (out string e) =>
                        {
                            e = null;
                            var valores = u.TargetProperties.Split(';', ',').Select(s => s.Trim()).Where(s => s.Length > 0)
                                .Select(n => (Nome: n, Valor: CriteriaOperator.Parse("[" + n + "]").Evaluate(alvo))).ToList();
                            // As XAF's SkipNullOrEmptyValues: a combination with an empty value is not checked.
                            if (a.SkipNullOrEmptyValues && valores.Any(v => Vazio(v.Valor))) return true;
                            var partes = valores.Select(v => (CriteriaOperator)new BinaryOperator(v.Nome, v.Valor)).ToArray();
                            return !os.GetObjects(tipo, CriteriaOperator.And(partes)).Cast<object>().Any(x => !ReferenceEquals(x, alvo));
                        });
                        break;
                }
            }
        }

        private static string Mensagem(RuleBaseAttribute a, string padrao) => a.CustomMessageTemplate ?? padrao;

        private static bool Vazio(object v) => v == null || v is string s && string.IsNullOrWhiteSpace(s) || v is DateTime d && d == DateTime.MinValue
            || v is Guid g && g == Guid.Empty || v is DevExpress.Xpo.XPCollection c && c.Count == 0;
    }

}
