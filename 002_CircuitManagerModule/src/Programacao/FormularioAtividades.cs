using System;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Programacao
{
    /// <summary>
    /// Gera e lê o formulário de informações da visita (HTML preenchível) e exporta as agendas dos
    /// casais. Ainda por fazer.
    /// </summary>
    public static class FormularioAtividades
    {
        /// <summary>O que a importação de um formulário alterou.</summary>
        public sealed record ResultadoImportacao(int Alterados, bool Reunioes, int NaoEncontrados, int Anciaos);

        public static string GerarArquivo(Visita visita, DateTime agora) => throw new NotImplementedException();

        public static string ExportarProgramacao(Visita visita, ProgramacaoCasal casal, DateTime agora) => throw new NotImplementedException();

        public static FormularioDados LerHtml(string html) => throw new NotImplementedException();

        public static ResultadoImportacao Importar(IObjectSpace objectSpace, FormularioDados dados) => throw new NotImplementedException();
    }
}
