/*
 * Code-registered validation rule for Irmao, checked in the Save context. It rejects a record
 * flagged Irma that is also flagged Anciao, Servo or OradorAssembleia.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using static DevExpress.Xpo.DB.DataStoreLongrunnersWatch;

namespace CircuitManager.Module.Validations;

[CodeRule()]
public class RuleIrmaoValidation : RuleBase<Irmao>
{
    protected override bool IsValidInternal(Irmao target, out string errorMessageTemplate)
    {
        errorMessageTemplate = null;

        // Checks stop at the first conflict, so only one message is reported even when several
        // flags clash.
        if (target.Irma && target.Anciao)
        {
            errorMessageTemplate = "Uma irmã não pode ser designada ancião!";
            return false;
        }
        if (target.Irma && target.Servo)
        {
            errorMessageTemplate = "Uma irmã não pode ser designada servo!";
            return false;
        }
        if (target.Irma && target.OradorAssembleia)
        {
            errorMessageTemplate = "Uma irmã não pode ser designada como orador de assembleia!";
            return false;
        }

        return true;
    }
    public RuleIrmaoValidation() : base("", "Save") { }
    public RuleIrmaoValidation(IRuleBaseProperties properties) : base(properties) { }
}
