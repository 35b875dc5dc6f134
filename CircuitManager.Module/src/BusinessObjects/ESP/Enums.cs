/*
 * Enums for pioneer school events and students. Each member carries an XafDisplayName caption that
 * the UI shows in place of its identifier.
 */
using DevExpress.ExpressApp.DC;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    /// <summary>
    /// Numbered from 1, so Secao1 through Secao4 store 1 to 4 and a field left at its default of 0
    /// matches no member.
    /// </summary>
    public enum EventSection
    {
        [XafDisplayName("Seção de Treino 1")]
        Secao1 = 1,
        [XafDisplayName("Seção de Treino 2")]
        Secao2,
        [XafDisplayName("Seção de Treino 3")]
        Secao3,
        [XafDisplayName("Seção de Treino 4")]
        Secao4
    }

    /// <summary>
    /// Has no explicit start, so AguardandoConfirmacao is 0 and is what an unset field holds.
    /// </summary>
    public enum StatusAluno
    {
        [XafDisplayName("Aguardando confirmação")]
        AguardandoConfirmacao,
        [XafDisplayName("Confirmado")]
        Confirmado,
        [XafDisplayName("Desistente")]
        Desistente
    }

    /// <summary>
    /// Also numbered from 1: Assignment1 is 1 and Assignment18 is 18, so each stored number equals
    /// the member's suffix.
    /// </summary>
    public enum StudentAssignments
    {
        [XafDisplayName("Designação 1")]
        Assignment1 = 1,
        [XafDisplayName("Designação 2")]
        Assignment2,
        [XafDisplayName("Designação 3")]
        Assignment3,
        [XafDisplayName("Designação 4")]
        Assignment4,
        [XafDisplayName("Designação 5")]
        Assignment5,
        [XafDisplayName("Designação 6")]
        Assignment6,
        [XafDisplayName("Designação 7")]
        Assignment7,
        [XafDisplayName("Designação 8")]
        Assignment8,
        [XafDisplayName("Designação 9")]
        Assignment9,
        [XafDisplayName("Designação 10")]
        Assignment10,
        [XafDisplayName("Designação 11")]
        Assignment11,
        [XafDisplayName("Designação 12")]
        Assignment12,
        [XafDisplayName("Designação 13")]
        Assignment13,
        [XafDisplayName("Designação 14")]
        Assignment14,
        [XafDisplayName("Designação 15")]
        Assignment15,
        [XafDisplayName("Designação 16")]
        Assignment16,
        [XafDisplayName("Designação 17")]
        Assignment17,
        [XafDisplayName("Designação 18")]
        Assignment18
    }
}
