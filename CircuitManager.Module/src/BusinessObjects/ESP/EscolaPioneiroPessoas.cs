/*
 * Two criteria strings for picking people. Aluno wants an active or absent congregation plus a
 * pioneer, special pioneer or other-circuit origin. Instrutor wants a non-Irma in such a
 * congregation who is Anciao or not of Circuito origin.
 */
namespace CircuitManager.Module.BusinessObjects.ESP
{
    public static class EscolaPioneiroPessoas
    {
        private const string Circuito = "##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Circuito#";
        private const string OutroCircuito = "##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,OutroCircuito#";
        private const string CongregacaoAtiva = "([Congregacao] Is Null Or [Congregacao.Ativa] = True)";

        public const string Aluno = CongregacaoAtiva + " And ([Pioneiro] = True Or [PioneiroEspecial] = True Or [Origem] = " + OutroCircuito + ")";

        public const string Instrutor = "[Irma] = False And " + CongregacaoAtiva + " And ([Anciao] = True Or [Origem] <> " + Circuito + ")";
    }
}
