using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace CircuitManager.Module.Programacao
{
    /// <summary>
    /// Gera e lê o formulário de informações da visita e exporta as agendas dos casais. Os dois são
    /// uma página HTML só, que abre em qualquer celular, com o <see cref="FormularioDados"/> em JSON
    /// dentro dela: o formulário deixa os campos editáveis e, ao salvar, grava uma cópia da página
    /// com o JSON alterado, que volta para cá em <see cref="LerHtml"/> e <see cref="Importar"/>; a
    /// agenda (Completo falso) só mostra a semana do casal, com um botão para comentar cada item.
    /// </summary>
    public static partial class FormularioAtividades
    {
        /// <summary>O que a importação de um formulário alterou.</summary>
        public sealed record ResultadoImportacao(int Alterados, bool Reunioes, int NaoEncontrados, int Anciaos);

        /// <summary>Id do elemento script que leva o JSON na página.</summary>
        internal const string IdDados = "formulario-dados";

        // The default encoder escapes <, > and & as \u003C…, so the JSON can never close the
        // script element it sits in.
        internal static readonly JsonSerializerOptions Json = new()
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All)
        };

        /// <summary>
        /// Grava o formulário completo da visita (programação dos dois casais, pastoreios e a parte
        /// dos anciãos) na pasta da visita e devolve o caminho. A programação padrão que faltar na
        /// visita é criada antes (<see cref="ProgramacaoPadrao.Aplicar"/>): o chamador grava.
        /// </summary>
        public static string GerarArquivo(Visita visita, DateTime agora)
        {
            ProgramacaoPadrao.Aplicar(visita);
            return Gravar(visita, $"Informações da Visita - {visita.Congregacao?.Nome}.html", Dados(visita, ProgramacaoCasal.Superintendente, agora, true));
        }

        /// <summary>
        /// Grava a agenda de um dos casais (reuniões, serviço de campo, os estudos do casal e as
        /// refeições) na pasta da visita e devolve o caminho.
        /// </summary>
        public static string ExportarProgramacao(Visita visita, ProgramacaoCasal casal, DateTime agora)
        {
            ProgramacaoPadrao.Aplicar(visita);
            string nome = casal == ProgramacaoCasal.Acompanhante ? "Agenda do casal acompanhante" : "Agenda do casal viajante";
            return Gravar(visita, $"{nome} - {visita.Congregacao?.Nome}.html", Dados(visita, casal, agora, false));
        }

        /// <summary>Tira da página o JSON do formulário, como ele foi editado.</summary>
        public static FormularioDados LerHtml(string html)
        {
            var achado = Regex.Match(html ?? string.Empty, $"<script[^>]*id=\"{IdDados}\"[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!achado.Success)
            {
                throw new InvalidDataException("O arquivo não é um formulário de informações da visita do Circuit Manager.");
            }
            var dados = JsonSerializer.Deserialize<FormularioDados>(achado.Groups[1].Value.Trim(), Json);
            if (dados == null || dados.VisitaId == Guid.Empty)
            {
                throw new InvalidDataException("O formulário não diz de qual visita ele é.");
            }
            return dados;
        }

        /// <summary>
        /// Passa o formulário preenchido para a visita dele: os dias e horários das reuniões na
        /// congregação, as linhas da programação (editadas ou apagadas), a pauta, as recomendações e
        /// as sugestões da última visita. Linhas que já não existem na visita são contadas e
        /// ignoradas; itens novos da pauta e das recomendações entram uma vez só (pelo Id do
        /// formulário), de modo que importar de novo o mesmo arquivo não altera nada.
        /// </summary>
        public static ResultadoImportacao Importar(IObjectSpace objectSpace, FormularioDados dados)
        {
            if (!dados.Completo)
            {
                throw new InvalidOperationException($"O arquivo é a agenda de um casal da visita a {dados.Congregacao}, não o formulário de informações da visita: não há o que importar.");
            }
            var visita = objectSpace.GetObjectByKey<Visita>(dados.VisitaId)
                ?? throw new InvalidOperationException($"A visita a {dados.Congregacao} ({dados.Periodo}) do formulário não existe mais.");
            var removidos = new HashSet<Guid>(dados.Removidos ?? []);
            int naoEncontrados = 0;

            bool reunioes = false;
            if (visita.Congregacao is { } congregacao && dados.Reunioes is { } r)
            {
                reunioes |= Mudar(congregacao.DiaMeioSemana, Dia(r.MeioDia), v => congregacao.DiaMeioSemana = v);
                reunioes |= Mudar(congregacao.HoraMeioSemana, Hora(r.MeioHora), v => congregacao.HoraMeioSemana = v);
                reunioes |= Mudar(congregacao.DiaFimSemana, Dia(r.FimDia), v => congregacao.DiaFimSemana = v);
                reunioes |= Mudar(congregacao.HoraFimSemana, Hora(r.FimHora), v => congregacao.HoraFimSemana = v);
            }

            int alterados = Linhas(visita.ProgramacaoCampos, dados.Campo, f => f.Id, removidos, ref naoEncontrados, (c, f) =>
                Mudar(c.Hora, Hora(f.Hora), v => c.Hora = v) | Texto(c.Local, f.Local, v => c.Local = v));
            alterados += Linhas(visita.ProgramacaoPastoreios, dados.Pastoreios, f => f.Id, removidos, ref naoEncontrados, (p, f) =>
                Mudar(p.Hora, Hora(f.Hora), v => p.Hora = v) | Texto(p.Acompanhante, f.Acompanhante, v => p.Acompanhante = v)
                | Texto(p.Publicador, f.Publicador, v => p.Publicador = v) | Texto(p.Local, f.Local, v => p.Local = v)
                | Texto(p.Endereco, f.Endereco, v => p.Endereco = v) | Texto(p.Comentarios, f.Comentarios, v => p.Comentarios = v));
            alterados += Linhas(visita.ProgramacaoEstudos, dados.Estudos, f => f.Id, removidos, ref naoEncontrados, (e, f) =>
                Mudar(e.Hora, Hora(f.Hora), v => e.Hora = v) | Texto(e.Publicador, f.Publicador, v => e.Publicador = v)
                | Texto(e.Telefone, f.Telefone, v => e.Telefone = v) | Texto(e.Publicacao, f.Publicacao, v => e.Publicacao = v)
                | Texto(e.Local, f.Local, v => e.Local = v) | Texto(e.Endereco, f.Endereco, v => e.Endereco = v));
            alterados += Linhas(visita.ProgramacaoRefeicoes, dados.Refeicoes, f => f.Id, removidos, ref naoEncontrados, (e, f) =>
                Mudar(e.Hora, Hora(f.Hora), v => e.Hora = v) | Texto(e.Observacao, f.Observacao, v => e.Observacao = v)
                | Texto(e.Anfitriao, f.Anfitriao, v => e.Anfitriao = v) | Texto(e.Telefone, f.Telefone, v => e.Telefone = v)
                | Texto(e.Endereco, f.Endereco, v => e.Endereco = v));

            int anciaos = Itens(objectSpace, visita.Pautas, dados.Pauta, removidos, ref naoEncontrados,
                p => p.IdFormulario, (p, id) => p.IdFormulario = id, f => f.Id, f => f.Nova,
                f => Vazio(f.Assunto) && Vazio(f.Fonte) && Vazio(f.QuemSugeriu),
                (p, f) => Texto(p.Assunto, f.Assunto, v => p.Assunto = v) | Texto(p.Fonte, f.Fonte, v => p.Fonte = v)
                    | Texto(p.QuemSugeriu, f.QuemSugeriu, v => p.QuemSugeriu = v));
            anciaos += Itens(objectSpace, visita.Recomendacoes, dados.Recomendacoes, removidos, ref naoEncontrados,
                p => p.IdFormulario, (p, id) => p.IdFormulario = id, f => f.Id, f => f.Nova,
                f => Vazio(f.Nome) && Vazio(f.Descricao),
                (p, f) => Texto(p.Nome, f.Nome, v => p.Nome = v) | Mudar(p.DataNascimento, Data(f.Nascimento), v => p.DataNascimento = v)
                    | Mudar(p.DataBatismo, Data(f.Batismo), v => p.DataBatismo = v)
                    | Mudar(p.Para, f.Para is int para && Enum.IsDefined(typeof(RecomendacaoPara), para) ? (RecomendacaoPara?)para : null, v => p.Para = v)
                    | Mudar(p.Tipo, f.Tipo is int tipo && Enum.IsDefined(typeof(RecomendacaoTipo), tipo) ? (RecomendacaoTipo?)tipo : null, v => p.Tipo = v)
                    | Mudar(p.Casado, f.Casado, v => p.Casado = v) | Mudar(p.PossuiFilhos, f.Filhos, v => p.PossuiFilhos = v)
                    | Mudar(p.AdoracaoFamilia, f.Adoracao, v => p.AdoracaoFamilia = v) | Mudar(p.RecomendadoAntes, f.RecomendadoAntes, v => p.RecomendadoAntes = v)
                    | Mudar(p.Removido, f.Removido, v => p.Removido = v) | Texto(p.Descricao, f.Descricao, v => p.Descricao = v));
            if (Texto(visita.SugestoesUltimaVisita, dados.UltimaVisita, v => visita.SugestoesUltimaVisita = v))
            {
                anciaos++;
            }

            return new ResultadoImportacao(alterados, reunioes, naoEncontrados, anciaos);
        }

        /// <summary>
        /// O formulário da visita: completo, com os dois casais, os pastoreios e a parte dos anciãos;
        /// senão, a agenda do casal informado. Também é a programação do painel portátil.
        /// </summary>
        internal static FormularioDados Dados(Visita visita, ProgramacaoCasal casal, DateTime agora, bool completo)
        {
            var congregacao = visita.Congregacao;
            var circuito = congregacao?.Circuito ?? visita.Circuito;
            var paralelo = visita.SupSubstitutoParalelo;
            var acompanhante = visita.SupSubstituto;
            // In a parallel visit the substitute and his wife make the visit instead of the circuit
            // overseer's couple.
            var dados = new FormularioDados
            {
                GeradoEm = agora,
                VisitaId = visita.Oid,
                Casal = (int)casal,
                Congregacao = congregacao?.Nome,
                Numero = congregacao?.Numero ?? 0,
                Periodo = visita.DataCompleta,
                Inicio = visita.Data,
                Irmao = paralelo != null ? paralelo.NomeReduzido ?? paralelo.Nome : circuito?.NomeReduzido,
                Irma = paralelo != null ? paralelo.PessoaConjuge?.Nome ?? paralelo.Conjuge : circuito?.Esposa,
                IrmaoAcompanhante = acompanhante == null ? null : acompanhante.NomeReduzido ?? acompanhante.Nome,
                IrmaAcompanhante = acompanhante?.PessoaConjuge?.Nome ?? acompanhante?.Conjuge,
                Superintendente = paralelo?.Nome ?? circuito?.SupteCircuito,
                Completo = completo,
                Reunioes = new FormularioReunioes
                {
                    MeioDia = (int?)congregacao?.DiaMeioSemana,
                    MeioHora = Horario.Texto(congregacao?.HoraMeioSemana),
                    FimDia = (int?)congregacao?.DiaFimSemana,
                    FimHora = Horario.Texto(congregacao?.HoraFimSemana),
                },
                Campo = ProgramacaoPadrao.Ordenados(visita.ProgramacaoCampos).Select(c => new FormularioCampo
                {
                    Id = c.Oid, Dia = (int)c.Dia, Data = ProgramacaoPadrao.Data(visita, c.Dia), Hora = Horario.Texto(c.Hora), Local = c.Local,
                }).ToList(),
                Estudos = ProgramacaoPadrao.Ordenados(visita.ProgramacaoEstudos).Where(e => completo || e.Casal == casal).Select(e => new FormularioEstudo
                {
                    Id = e.Oid, Casal = (int)e.Casal, Pessoa = (int)e.Pessoa, Dia = (int)e.Dia, Data = ProgramacaoPadrao.Data(visita, e.Dia),
                    Hora = Horario.Texto(e.Hora), Publicador = e.Publicador, Telefone = e.Telefone, Publicacao = e.Publicacao, Local = e.Local, Endereco = e.Endereco,
                }).ToList(),
                // The meals belong to the overseer's couple (UnificarRefeicoes), and both couples'
                // agendas show them.
                Refeicoes = ProgramacaoPadrao.Ordenados(visita.ProgramacaoRefeicoes).Select(r => new FormularioRefeicao
                {
                    Id = r.Oid, Casal = (int)r.Casal, Dia = (int)r.Dia, Data = ProgramacaoPadrao.Data(visita, r.Dia), Hora = Horario.Texto(r.Hora),
                    Observacao = r.Observacao, Anfitriao = r.Anfitriao, Telefone = r.Telefone, Endereco = r.Endereco,
                }).ToList(),
            };
            if (completo)
            {
                dados.Pastoreios = ProgramacaoPadrao.Ordenados(visita.ProgramacaoPastoreios).Select(p => new FormularioPastoreio
                {
                    Id = p.Oid, Dia = (int)p.Dia, Data = ProgramacaoPadrao.Data(visita, p.Dia), Hora = Horario.Texto(p.Hora), Acompanhante = p.Acompanhante,
                    Local = p.Local, Endereco = p.Endereco, Publicador = p.Publicador, Comentarios = p.Comentarios,
                }).ToList();
                dados.Pauta = visita.Pautas.OrderBy(p => p.Ordem).Select(p => new FormularioPauta
                {
                    Id = p.IdFormulario != Guid.Empty ? p.IdFormulario : p.Oid, Assunto = p.Assunto, Fonte = p.Fonte, QuemSugeriu = p.QuemSugeriu,
                }).ToList();
                dados.Recomendacoes = visita.Recomendacoes.OrderBy(p => p.Ordem).Select(p => new FormularioRecomendacao
                {
                    Id = p.IdFormulario != Guid.Empty ? p.IdFormulario : p.Oid, Nome = p.Nome, Nascimento = p.DataNascimento?.ToString("yyyy-MM-dd"),
                    Batismo = p.DataBatismo?.ToString("yyyy-MM-dd"), Para = (int?)p.Para, Tipo = (int?)p.Tipo, Casado = p.Casado, Filhos = p.PossuiFilhos,
                    Adoracao = p.AdoracaoFamilia, RecomendadoAntes = p.RecomendadoAntes, Removido = p.Removido, Descricao = p.Descricao,
                }).ToList();
                dados.UltimaVisita = visita.SugestoesUltimaVisita;
                dados.Orientacoes = ProgramacaoPadrao.Orientacoes(visita.Session.FindObject<Configuracao>(null));
            }
            return dados;
        }

        private static string Gravar(Visita visita, string nome, FormularioDados dados)
        {
            string caminho = Path.Combine(visita.DiretorioCongregacaoVisita(), string.Concat(nome.Split(Path.GetInvalidFileNameChars())));
            string titulo = (dados.Completo ? "Informações da Visita" : "Agenda da visita") + $" · {dados.Congregacao} · {dados.Periodo}";
            string html = Pagina
                .Replace("{{TITULO}}", System.Net.WebUtility.HtmlEncode(titulo))
                .Replace("{{DADOS}}", JsonSerializer.Serialize(dados, Json));
            File.WriteAllText(caminho, html, new UTF8Encoding(false));
            return caminho;
        }

        /// <summary>
        /// Copia o formulário para as linhas da visita e apaga as que o formulário removeu; devolve
        /// quantas mudaram.
        /// </summary>
        private static int Linhas<T, F>(XPCollection<T> linhas, IEnumerable<F> doFormulario, Func<F, Guid> id, ISet<Guid> removidos,
            ref int naoEncontrados, Func<T, F, bool> copiar) where T : BaseObject
        {
            int alterados = 0;
            foreach (var item in doFormulario ?? [])
            {
                var linha = linhas.FirstOrDefault(l => l.Oid == id(item));
                if (linha == null)
                {
                    naoEncontrados++;
                }
                else if (copiar(linha, item))
                {
                    alterados++;
                }
            }
            foreach (var linha in linhas.Where(l => removidos.Contains(l.Oid)).ToList())
            {
                linha.Delete();
                alterados++;
            }
            return alterados;
        }

        /// <summary>
        /// Pauta e recomendações: como <see cref="Linhas"/>, mais os itens novos, criados uma vez e
        /// achados depois pelo Id que o formulário deu a eles.
        /// </summary>
        private static int Itens<T, F>(IObjectSpace objectSpace, XPCollection<T> itens, IEnumerable<F> doFormulario, ISet<Guid> removidos,
            ref int naoEncontrados, Func<T, Guid> idFormulario, Action<T, Guid> definirId, Func<F, Guid> id, Func<F, bool> nova, Func<F, bool> vazia,
            Func<T, F, bool> copiar) where T : BaseObject
        {
            int alterados = 0;
            foreach (var item in doFormulario ?? [])
            {
                var existente = itens.FirstOrDefault(i => idFormulario(i) == id(item) || i.Oid == id(item));
                if (existente == null)
                {
                    // An item that was on the form but is gone from the visit is not recreated;
                    // an empty new one is just an unused blank.
                    if (!nova(item))
                    {
                        naoEncontrados++;
                        continue;
                    }
                    if (vazia(item))
                    {
                        continue;
                    }
                    existente = objectSpace.CreateObject<T>();
                    definirId(existente, id(item));
                    itens.Add(existente);
                    copiar(existente, item);
                    alterados++;
                }
                else if (copiar(existente, item))
                {
                    alterados++;
                }
            }
            foreach (var item in itens.Where(i => removidos.Contains(i.Oid) || removidos.Contains(idFormulario(i))).ToList())
            {
                item.Delete();
                alterados++;
            }
            return alterados;
        }

        private static bool Vazio(string texto) => string.IsNullOrWhiteSpace(texto);

        /// <summary>Blank text is stored as null; outer spaces and line-ending styles do not count as a change.</summary>
        private static bool Texto(string atual, string novo, Action<string> definir)
        {
            if (Normal(atual) == Normal(novo))
            {
                return false;
            }
            definir(Vazio(novo) ? null : novo.Trim());
            return true;
        }

        private static string Normal(string texto) => Vazio(texto) ? null : texto.Trim().Replace("\r\n", "\n");

        private static bool Mudar<T>(T atual, T novo, Action<T> definir)
        {
            if (EqualityComparer<T>.Default.Equals(atual, novo))
            {
                return false;
            }
            definir(novo);
            return true;
        }

        private static TimeSpan? Hora(string texto) => Horario.Ler(texto).hora;

        private static DiaSemana? Dia(int? dia) => dia is int d && Enum.IsDefined(typeof(DiaSemana), d) ? (DiaSemana)d : null;

        /// <summary>The date input gives yyyy-MM-dd; a date typed by hand in dd/MM/yyyy is read too.</summary>
        private static DateTime? Data(string texto)
            => DateTime.TryParseExact(texto?.Trim(), ["yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                ? data : null;
    }
}
