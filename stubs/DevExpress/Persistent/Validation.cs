// Stand-in for DevExpress XAF (DevExpress.Persistent.Validation): rule attributes and the validator, written from the project's callers.
namespace DevExpress.Persistent.Validation
{
    public static class DefaultContexts
    {
        public const string Save = "Save";
        public const string Delete = "Delete";
    }

    public enum ValidationState { Skipped, Valid, Invalid }
    public enum ValueComparisonType { Equals, NotEquals, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }
    public enum ParametersMode { Value, Expression }
    public enum ValidationResultType { Error, Warning, Information }

    public abstract class RuleBaseAttribute : Attribute
    {
        protected RuleBaseAttribute() { }
        protected RuleBaseAttribute(string id, string targetContextIDs) { Id = id; TargetContextIDs = targetContextIDs; }
        public string Id { get; }
        public string TargetContextIDs { get; set; } = DefaultContexts.Save;
        public string CustomMessageTemplate { get; set; }
        public string TargetCriteria { get; set; }
        public bool SkipNullOrEmptyValues { get; set; } = true;
        public ValidationResultType ResultType { get; set; }
        public string UsedProperties { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleRequiredFieldAttribute : RuleBaseAttribute
    {
        public RuleRequiredFieldAttribute() { }
        public RuleRequiredFieldAttribute(string id, string targetContextIDs) : base(id, targetContextIDs) { }
        public RuleRequiredFieldAttribute(string id, string targetContextIDs, string messageTemplate) : base(id, targetContextIDs) { CustomMessageTemplate = messageTemplate; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RuleCriteriaAttribute : RuleBaseAttribute
    {
        public RuleCriteriaAttribute(string criteria) { Criteria = criteria; }
        public RuleCriteriaAttribute(string id, string targetContextIDs, string criteria) : base(id, targetContextIDs) { Criteria = criteria; }
        public string Criteria { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleUniqueValueAttribute : RuleBaseAttribute
    {
        public RuleUniqueValueAttribute() { }
        public RuleUniqueValueAttribute(string id, string targetContextIDs) : base(id, targetContextIDs) { }
        /// <summary>
        /// A plain bool in this stub; in XAF this property takes the CriteriaEvaluationBehavior
        /// enum, which chooses whether the uniqueness lookup runs inside the current transaction or
        /// before it.
        /// </summary>
        public bool CriteriaEvaluationBehavior { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleRegularExpressionAttribute : RuleBaseAttribute
    {
        public RuleRegularExpressionAttribute(string pattern) { Pattern = pattern; }
        public RuleRegularExpressionAttribute(string id, string context, string regularExpression) : base(id, context) { Pattern = regularExpression; }
        public string Pattern { get; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class RuleFromBoolPropertyAttribute : RuleBaseAttribute
    {
        public RuleFromBoolPropertyAttribute() { }
        public RuleFromBoolPropertyAttribute(string id, string targetContextIDs) : base(id, targetContextIDs) { }
        public RuleFromBoolPropertyAttribute(string id, string targetContextIDs, string messageTemplate) : base(id, targetContextIDs) { CustomMessageTemplate = messageTemplate; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleValueComparisonAttribute : RuleBaseAttribute
    {
        public RuleValueComparisonAttribute(string id, string targetContextIDs, ValueComparisonType operatorType, object rightOperand, ParametersMode mode) : base(id, targetContextIDs)
        {
            OperatorType = operatorType;
            RightOperand = rightOperand;
            Mode = mode;
        }
        public RuleValueComparisonAttribute(string id, string targetContextIDs, ValueComparisonType operatorType, object rightOperand) : this(id, targetContextIDs, operatorType, rightOperand, ParametersMode.Value) { }
        public ValueComparisonType OperatorType { get; }
        public object RightOperand { get; }
        public ParametersMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RuleObjectExistsAttribute : RuleBaseAttribute
    {
        public RuleObjectExistsAttribute(string id, string targetContextIDs, string criteria) : base(id, targetContextIDs) { Criteria = criteria; }
        public string Criteria { get; }
        public bool InvertResult { get; set; }
        public bool LooksFor { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RuleCombinationOfPropertiesIsUniqueAttribute : RuleBaseAttribute
    {
        public RuleCombinationOfPropertiesIsUniqueAttribute(string targetProperties) { TargetProperties = targetProperties; }
        public RuleCombinationOfPropertiesIsUniqueAttribute(string id, string targetContextIDs, string targetProperties) : base(id, targetContextIDs) { TargetProperties = targetProperties; }
        public string TargetProperties { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CodeRuleAttribute : Attribute { }

    public interface IRuleBaseProperties
    {
        string Id { get; set; }
        string TargetContextIDs { get; set; }
        string CustomMessageTemplate { get; set; }
        Type TargetType { get; set; }
        string TargetCriteria { get; set; }
        bool SkipNullOrEmptyValues { get; set; }
    }

    public class RuleBaseProperties : IRuleBaseProperties
    {
        public string Id { get; set; }
        public string TargetContextIDs { get; set; }
        public string CustomMessageTemplate { get; set; }
        public Type TargetType { get; set; }
        public string TargetCriteria { get; set; }
        public bool SkipNullOrEmptyValues { get; set; }
    }

    public interface IRule
    {
        string Id { get; }
        IRuleBaseProperties Properties { get; }
        ICollection<string> UsedProperties { get; }
        bool Validate(object target, out string errorMessageTemplate);
    }

    public abstract class RuleBase : IRule
    {
        protected RuleBase(string id, string targetContextIDs, Type targetType)
        {
            Properties = new RuleBaseProperties { Id = id, TargetContextIDs = targetContextIDs, TargetType = targetType };
        }
        protected RuleBase(IRuleBaseProperties properties) { Properties = properties; }
        public string Id => Properties.Id;
        public IRuleBaseProperties Properties { get; }
        public virtual ICollection<string> UsedProperties { get; } = new List<string>();
        public bool Validate(object target, out string errorMessageTemplate) => IsValidInternal(target, out errorMessageTemplate);
        protected abstract bool IsValidInternal(object target, out string errorMessageTemplate);
    }

    public abstract class RuleBase<T> : RuleBase
    {
        protected RuleBase(string id, string targetContextIDs) : base(id, targetContextIDs, typeof(T)) { }
        protected RuleBase(IRuleBaseProperties properties) : base(properties) { }
        protected abstract bool IsValidInternal(T target, out string errorMessageTemplate);
        protected sealed override bool IsValidInternal(object target, out string errorMessageTemplate) => IsValidInternal((T)target, out errorMessageTemplate);
    }

    public class RuleSetValidationResultItem(IRule rule, object target, string contextId, ValidationState state, string errorMessage)
    {
        public IRule Rule { get; } = rule;
        public string RuleName => Rule?.Id;
        public object Target { get; } = target;
        public string ContextId { get; } = contextId;
        public ValidationState State { get; } = state;
        public string ErrorMessage { get; } = errorMessage;
    }

    public class RuleSetValidationResult
    {
        public List<RuleSetValidationResultItem> Results { get; } = new();
        public ValidationState State => Results.Any(r => r.State == ValidationState.Invalid) ? ValidationState.Invalid : ValidationState.Valid;
        public string GetFormattedErrorMessage() => string.Join(Environment.NewLine, Results.Where(r => r.State == ValidationState.Invalid).Select(r => r.ErrorMessage));
    }

    public class ValidationCompletedEventArgs(RuleSetValidationResult result) : EventArgs
    {
        public RuleSetValidationResult Result { get; } = result;
        public bool Successful => Result == null || Result.State != ValidationState.Invalid;
        public bool Handled { get; set; }
    }

    public class ValidationException(string message, RuleSetValidationResult result) : Exception(message)
    {
        public RuleSetValidationResult Result { get; } = result;
    }

    public interface IValidator
    {
        event EventHandler<ValidationCompletedEventArgs> ValidationCompleted;
        RuleSetValidationResult ValidateTarget(DevExpress.ExpressApp.IObjectSpace objectSpace, object target, string context);
    }

    public static class Validator
    {
        public static RuleSet RuleSet { get; } = new();
        public static IValidator GetService(IServiceProvider serviceProvider) => serviceProvider?.GetService(typeof(IValidator)) as IValidator ?? RuleSet;
    }
}
