using System.Net;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Programacao;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.XtraReports.UI;

namespace CircuitManager.Module.Painel;

/// <summary>
/// Monta a fotografia da visita para o celular ou tablet (<see cref="PortatilDados"/>: o mesmo que
/// a visita em foco do painel inicial, mais a programação da semana, a agenda e os relatórios) e
/// importa de volta as anotações feitas nele. A página em si está em PainelPortatil.Html.cs.
/// </summary>
public static partial class PainelPortatil
{
    /// <summary>O que a importação das anotações alterou.</summary>
    public sealed record ResultadoImportacao(bool Observacoes, bool Relatorio, int Pessoas, bool JaImportado);

    /// <summary>As reuniões da visita que têm anotação própria no painel (chaves de <see cref="PortatilNotas.Reunioes"/>).</summary>
    public static readonly IReadOnlyList<string> Reunioes = ["Reunião do meio de semana", "Reunião do fim de semana", "Reunião com anciãos e servos"];

    public static PortatilDados Montar(IObjectSpace objectSpace, Visita visita, DateTime agora)
    {
        var congregacao = visita.Congregacao ?? throw new InvalidOperationException("O painel portátil é feito para visitas a congregações.");
        var servico = new PainelInicialService(objectSpace);
        var foco = servico.CarregarVisita(visita);

        static PortatilContato? Contato(PessoaContato? c) => c == null ? null : new PortatilContato(c.Nome, c.Telefone, c.WhatsApp, c.Email);
        static IEnumerable<PortatilPessoa> Grupo(string grupo, IEnumerable<PessoaResumo> pessoas) => pessoas.Select(p =>
            new PortatilPessoa(p.Alvo.Oid, grupo, p.Nome, p.Funcao, p.Privilegios, p.Telefone, p.WhatsApp, p.Avaliacao, p.Potencial, p.Comentarios, p.Assuntos) { Email = p.Email });
        // Only the texts that are filled in go to the phone.
        static IReadOnlyList<PortatilTexto> Textos(params (string Titulo, string Texto)[] textos)
            => textos.Where(t => !string.IsNullOrWhiteSpace(t.Texto)).Select(t => new PortatilTexto(t.Titulo, t.Texto)).ToList();

        return new PortatilDados
        {
            GeradoEm = agora,
            VisitaId = visita.Oid,
            CongregacaoId = congregacao.Oid,
            Congregacao = foco.CongregacaoNome,
            Numero = foco.CongregacaoNumero,
            Tipo = foco.Tipo,
            Periodo = foco.Periodo,
            Inicio = foco.Data,
            Fim = foco.DataFinal,
            Esquema = foco.Esquema,
            Endereco = foco.Endereco,
            Coordenador = Contato(foco.Coordenador),
            Secretario = Contato(foco.Secretario),
            DataAnterior = foco.DataAnterior,
            AtualLancado = foco.AtualLancado,
            AssistenciaFonte = foco.AssistenciaFonte,
            ReuniaoMeioSemana = congregacao.ReuniaoMeioSemana,
            ReuniaoFimSemana = congregacao.ReuniaoFimSemana,
            ObservacoesHtml = ObservacoesHtml(congregacao.Observacoes),
            Discursos = Textos(("Serviço", foco.DiscursoServico), ("Público", foco.DiscursoPublico), ("Final", foco.DiscursoFinal), ("Anciãos e servos", foco.TemaAnciaosServos)),
            Envios = [new("Betel informado", foco.AvisoBetel), new("Aviso à congregação", foco.AvisoCongregacao), new("Formulários", foco.Formularios)],
            Designacoes = Textos(("Anciãos", foco.DesignacaoAnciaos), ("Servos", foco.DesignacaoServos), ("Remoções", foco.Remocoes)),
            Paralelas = foco.Paralelas.Select(p => new PortatilTexto(p.Congregacao, p.Substituto)).ToList(),
            Kpis = foco.Kpis.Select(k => new PortatilKpi(k.Titulo, k.Atual, k.Anterior)).ToList(),
            Comparativo = foco.Comparativo.Select(c => new PortatilComparativo(c.Tipo, c.Atividade, c.Anterior, c.Atual)).ToList(),
            Assistencia = foco.Assistencia.Select(a => new PortatilAssistencia(a.Rotulo, a.MeioSemana, a.FimSemana)).ToList(),
            Pessoas = Grupo("Anciãos", foco.Anciaos).Concat(Grupo("Servos ministeriais", foco.Servos)).Concat(Grupo("Pioneiros", foco.Pioneiros)).ToList(),
            Atividades = [FormularioAtividades.Dados(visita, ProgramacaoCasal.Superintendente, agora, true)],
            Agenda = servico.CarregarCompromissos(visita.Data.Date, visita.DataFinal.Date.AddDays(1))
                .Select(c => new PortatilCompromisso(c.Inicio, c.Fim, c.DiaInteiro, c.Assunto, c.Local)).ToList(),
        };
    }

    /// <summary>Põe a foto (o que <paramref name="foto"/> der, null sem foto) no coordenador, no secretário e nas pessoas.</summary>
    public static void ColocarFotos(IObjectSpace objectSpace, Visita visita, PortatilDados dados, Func<Irmao, string> foto)
    {
        var fotos = new Dictionary<Guid, string?>();
        string? De(Irmao? irmao)
        {
            if (irmao == null)
            {
                return null;
            }
            if (!fotos.TryGetValue(irmao.Oid, out var uri))
            {
                fotos[irmao.Oid] = uri = foto(irmao);
            }
            return uri;
        }

        if (dados.Coordenador != null)
        {
            dados.Coordenador.Foto = De(visita.Congregacao?.Coordenador);
        }
        if (dados.Secretario != null)
        {
            dados.Secretario.Foto = De(visita.Congregacao?.Secretario);
        }
        foreach (var pessoa in dados.Pessoas)
        {
            pessoa.Foto = De(objectSpace.GetObjectByKey<Irmao>(pessoa.Id));
        }
    }

    /// <summary>O relatório da visita (Configuração › Relatório da Visita) da visita anterior a esta congregação, ou null.</summary>
    public static PortatilRelatorio? RelatorioAnterior(IObjectSpace objectSpace, Visita visita, Func<IReportDataV2, XtraReport> carregar)
    {
        var anterior = visita.VisitaAnterior
            ?? objectSpace.GetObjects<Visita>(CriteriaOperator.Parse("Congregacao.Oid = ? And Data < ?", visita.Congregacao?.Oid, visita.Data))
                .OrderByDescending(v => v.Data).FirstOrDefault();
        return anterior == null ? null : Relatorio(objectSpace, anterior, carregar);
    }

    /// <summary>O relatório da visita (Configuração › Relatório da Visita) desta visita, ou null sem relatório configurado.</summary>
    public static PortatilRelatorio? RelatorioAtual(IObjectSpace objectSpace, Visita visita, Func<IReportDataV2, XtraReport> carregar)
        => Relatorio(objectSpace, visita, carregar);

    /// <summary>
    /// O relatório exportado em PDF: uma página do painel que o celular abre no leitor de PDF
    /// (data URI em <see cref="PortatilRelatorio.Paginas"/>).
    /// </summary>
    private static PortatilRelatorio? Relatorio(IObjectSpace objectSpace, Visita visita, Func<IReportDataV2, XtraReport> carregar)
    {
        var dados = objectSpace.GetObjects<Configuracao>().FirstOrDefault()?.RelatorioFinalVisita;
        if (dados == null)
        {
            return null;
        }
        string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        try
        {
            using (var relatorio = carregar(dados))
            {
                relatorio.DataSource = new[] { visita };
                relatorio.ExportToPdf(arquivo);
            }
            return new PortatilRelatorio($"{dados.DisplayName} · {visita.DataCompleta}", ["data:application/pdf;base64," + Convert.ToBase64String(File.ReadAllBytes(arquivo))]);
        }
        finally
        {
            File.Delete(arquivo);
        }
    }

    /// <summary>
    /// Devolve à visita do painel o que foi anotado nele: as observações da congregação (quando
    /// vierem), as anotações gerais, das reuniões e da programação, acrescentadas ao Relatório da
    /// visita, e as de cada pessoa, acrescentadas aos Comentários dela. Texto que já está lá não é
    /// acrescentado de novo, de modo que importar duas vezes o mesmo arquivo não repete nada.
    /// </summary>
    public static ResultadoImportacao Importar(IObjectSpace objectSpace, PortatilConteudo conteudo)
    {
        var dados = conteudo.Dados ?? throw new InvalidDataException("O arquivo não tem os dados da visita.");
        var visita = objectSpace.GetObjectByKey<Visita>(dados.VisitaId)
            ?? throw new UserFriendlyException($"A visita a {dados.Congregacao} ({dados.Periodo}) deste painel não existe mais.");
        var notas = conteudo.Notas ?? new PortatilNotas();
        bool anotado = false;

        bool observacoes = false;
        if (notas.ObservacoesHtml != null && visita.Congregacao != null)
        {
            anotado = true;
            if (notas.ObservacoesHtml != visita.Congregacao.Observacoes)
            {
                visita.Congregacao.Observacoes = notas.ObservacoesHtml;
                observacoes = true;
            }
        }

        var linhas = new List<string>();
        if (!string.IsNullOrWhiteSpace(notas.Geral))
        {
            linhas.Add(notas.Geral.Trim());
        }
        linhas.AddRange((notas.Reunioes ?? []).Where(r => !string.IsNullOrWhiteSpace(r.Value)).Select(r => $"{r.Key}: {r.Value.Trim()}"));
        linhas.AddRange((notas.Agenda ?? []).Values.Where(a => !string.IsNullOrWhiteSpace(a?.Texto)).Select(a => $"{a.Rotulo}: {a.Texto.Trim()}"));
        anotado |= linhas.Count > 0;
        var novas = linhas.Where(l => !Contem(visita.Relatorio, l)).ToList();
        if (novas.Count > 0)
        {
            var quando = (notas.AlteradoEm is { Kind: DateTimeKind.Utc } utc ? utc.ToLocalTime() : notas.AlteradoEm) ?? dados.GeradoEm;
            visita.Relatorio = Acrescentar(visita.Relatorio, $"Anotações do painel portátil ({quando:dd/MM/yyyy HH:mm}):" + Environment.NewLine + string.Join(Environment.NewLine, novas));
        }

        int pessoas = 0;
        foreach (var nota in notas.Pessoas ?? [])
        {
            if (string.IsNullOrWhiteSpace(nota.Value))
            {
                continue;
            }
            anotado = true;
            var irmao = objectSpace.GetObjectByKey<Irmao>(nota.Key);
            if (irmao != null && !Contem(irmao.Comentarios, nota.Value.Trim()))
            {
                irmao.Comentarios = Acrescentar(irmao.Comentarios, $"Visita de {dados.Periodo}: {nota.Value.Trim()}");
                pessoas++;
            }
        }

        return new ResultadoImportacao(observacoes, novas.Count > 0, pessoas, anotado && !observacoes && novas.Count == 0 && pessoas == 0);
    }

    private static string Normal(string? texto) => (texto ?? string.Empty).Replace("\r\n", "\n");

    private static bool Contem(string? texto, string trecho) => Normal(texto).Contains(Normal(trecho));

    private static string Acrescentar(string? texto, string mais)
        => string.IsNullOrWhiteSpace(texto) ? mais : texto!.TrimEnd() + Environment.NewLine + Environment.NewLine + mais;

    /// <summary>As observações da congregação (HTML, RTF ou texto) como HTML para o painel.</summary>
    private static string? ObservacoesHtml(string? observacoes)
    {
        if (string.IsNullOrWhiteSpace(observacoes))
        {
            return null;
        }
        if (observacoes!.TrimStart().StartsWith("<"))
        {
            return observacoes;
        }
        var texto = PainelRegras.TextoSimples(observacoes);
        return texto == null ? null : WebUtility.HtmlEncode(texto).Replace("\n", "<br>");
    }
}
