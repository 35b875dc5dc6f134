/*
 * Builds and maintains a default weekly schedule: built-in day lists, the *Anteriores tables and
 * default guidance texts seed a Configuracao, which then serves as the template copied into each
 * Visita. CriarOrientacoes and CriarPadrao change a configuration only where it is empty or still
 * equal to a listed earlier default. Aplicar fills only the empty groups of a visit, while
 * Atualizar re-pairs every group with the template through Sincronizar. Both visit paths first run
 * UnificarRefeicoes, so meal rows end up only with the Superintendente couple. MigrarHorarios and
 * MigrarTurnos move times held as text into the TimeSpan Hora fields, and the Ordenados overloads
 * fix the order that pairing relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using DevExpress.Xpo;

namespace CircuitManager.Module.Programacao
{
    public static class ProgramacaoPadrao
    {
        /// <summary>
        /// Built-in day lists with two uses: CriarPadrao seeds configuration rows from them, and
        /// Aplicar falls back to them, with no time, when the configuration has no rows of that
        /// kind. DiasEstudo is applied once per ProgramacaoPessoa, so it yields six study rows, and
        /// DiasRefeicao alone includes Terca.
        /// </summary>
        readonly static DiaSemana[] DiasCampo = [DiaSemana.Quarta, DiaSemana.Quinta, DiaSemana.Sexta, DiaSemana.Sabado, DiaSemana.Domingo];
        readonly static DiaSemana[] DiasEstudo = [DiaSemana.Quarta, DiaSemana.Quinta, DiaSemana.Sexta];
        readonly static DiaSemana[] DiasPastoreio = [DiaSemana.Quarta, DiaSemana.Quinta, DiaSemana.Sexta, DiaSemana.Sabado, DiaSemana.Domingo];
        readonly static DiaSemana[] DiasRefeicao = [DiaSemana.Terca, DiaSemana.Quarta, DiaSemana.Quinta, DiaSemana.Sexta, DiaSemana.Sabado, DiaSemana.Domingo];
        /// <summary>
        /// Time given to every built-in meal row; built-in field, study and shepherding rows start
        /// with no time.
        /// </summary>
        static readonly TimeSpan HoraRefeicao = H(11, 30);

        // Repostos nas configurações criadas antes de a programação virar horário editável.
        static readonly (DiaSemana, TimeSpan?, string)[] CamposAnteriores =
        [
            (DiaSemana.Quarta,  H(8, 30),  null),
            (DiaSemana.Quarta,  H(15, 0),  null),
            (DiaSemana.Quinta,  H(9, 0),   "Estudos"),
            (DiaSemana.Quinta,  H(16, 0),  null),
            (DiaSemana.Sexta,   H(8, 30),  null),
            (DiaSemana.Sabado,  H(8, 30),  null),
            (DiaSemana.Domingo, H(8, 30),  null),
        ];
        /// <summary>
        /// Matched on (Dia, Ordem, Hora) only, with Pessoa taking no part. CriarPadrao expects
        /// exactly twice this many rows, 12, before it treats a study list as this earlier default.
        /// </summary>
        static readonly (DiaSemana, int, TimeSpan?)[] EstudosAnteriores =
        [
            (DiaSemana.Quarta, 0, H(15, 0)),  (DiaSemana.Quarta, 1, H(16, 0)),
            (DiaSemana.Quinta, 0, H(9, 0)),   (DiaSemana.Quinta, 1, H(10, 0)),
            (DiaSemana.Sexta,  0, null),      (DiaSemana.Sexta,  1, null),
        ];
        /// <summary>
        /// A configuration holding exactly these three rows, each with blank Comentarios, Local,
        /// Acompanhante and Publicador, is replaced by one untimed row per day of DiasPastoreio.
        /// </summary>
        static readonly (DiaSemana, int, TimeSpan?)[] PastoreiosAnteriores =
        [
            (DiaSemana.Quarta, 0, null), (DiaSemana.Quinta, 1, null), (DiaSemana.Sexta, 2, null),
        ];

        /// <summary>
        /// The three texts below are written into a configuration by CriarOrientacoes and shown by
        /// Orientacoes when nothing is stored.
        /// </summary>
        public const string OrientacaoPauta =
            "CCA: consulte os demais anciãos. Informe quem sugeriu.";

        public const string OrientacaoRecomendacoes =
            "Considerem o cap. 5 do sfg; od cap. 5, 6; textos: 1Ti 3:1-13; Tit 1:5-9; 1Pe 5:2; Tia 3:17, 18; idade: sfg 5 § 1.\r\nLembrem-se que estes nomes já devem ter sido enviados ao Escritório, com pelo menos um mês de antecedência.\r\nSe algum dos recomendados já foi removido ou repreendido, é importante que informem qual a transgressão, quando e onde ocorreu e quando as restrições foram totalmente levantadas (dia, mês e ano); se já foi SM ou ancião no passado, qual a data, o motivo e onde ocorreu o cancelamento?\r\nComentem as tarefas já realizadas como prospectivo ancião (partes de ensino e pastoreio) ou prospectivo SM (tarefas mecânicas - especifique). Designem partes nas reuniões para os recomendados para anciãos, para que o SC possa observá-los.\r\nEle tem adoração em família? Trata muito bem a esposa e os filhos, isso é notório na congregação? Comentem a situação da esposa e dos filhos.";

        public const string OrientacaoUltimaVisita =
            "Descrevam o que foi sugerido na última visita e o que já conseguiram colocar em prática.";

        /// <summary>
        /// Each entry's index becomes its Ordem when copied into a configuration and is also the
        /// index of its earlier texts in LembretesAnteriores. The two arrays must stay aligned, and
        /// LembretesAnteriores must be at least as long as this one.
        /// </summary>
        readonly static FormularioLembrete[] Lembretes =
        [
            new()
            {
                Icone = LembreteIcone.Hospedagem,
                Titulo = "Hospedagem e Alimentação",
                Texto = "O coordenador do corpo de anciãos deve se esforçar para seguir as orientações contidas no livro Pastoreiem 15:2-4, no subtítulo HOSPEDAGEM E REFEIÇÕES.",
            },
            new()
            {
                Icone = LembreteIcone.Documento,
                Titulo = "Informações Necessárias (S-61)",
                Texto = "O coordenador do corpo de anciãos deve se esforçar para seguir as orientações contidas no documento Informações Necessárias para a Visita do Superintendente de Circuito (S-61).",
            },
            new()
            {
                Icone = LembreteIcone.Video,
                Titulo = "Áudio e Vídeo",
                Texto = "Certifiquem-se de que os operadores de áudio e vídeo estejam se esforçando para seguir as orientações contidas no documento \"Como Reproduzir Áudio e Vídeo Durante as Reuniões\" (S-144).",
            },
        ];

        // Versões anteriores de cada lembrete.
        readonly static string[][] LembretesAnteriores =
        [
            ["O coordenador do corpo de anciãos deve seguir de perto as instruções fornecidas no SFL 15:2-4, debaixo do subtópico HOSPEDAGEM E REFEIÇÕES."],
            ["O coordenador do corpo de anciãos deve seguir de perto as instruções fornecidas no documento Informações Necessárias para a Visita do Superintendente de Circuito (S-61)."],
            ["Certifiquem-se de que as orientações sobre \"Como Reproduzir Áudio e Vídeo Durante as Reuniões\" (S-144) estejam sendo seguidas de perto."],
        ];

        /// <summary>
        /// Builds a time of day without seconds; H(11, 30) gives 11:30:00.
        /// </summary>
        static TimeSpan H(int horas, int minutos = 0) => new(horas, minutos, 0);

        /// <summary>
        /// Seeds guidance texts and reminders into a configuration and upgrades reminder texts
        /// still equal to a listed earlier version. Returns true when any value was set.
        /// </summary>
        public static bool CriarOrientacoes(Configuracao config)
        {
            var alterado = false;
            // An empty string in any of the three counts as set, so only a configuration where all
            // three are null is filled.
            if (config.OrientacaoPauta is null && config.OrientacaoRecomendacoes is null && config.OrientacaoUltimaVisita is null)
            {
                config.OrientacaoPauta = OrientacaoPauta;
                config.OrientacaoRecomendacoes = OrientacaoRecomendacoes;
                config.OrientacaoUltimaVisita = OrientacaoUltimaVisita;
                alterado = true;
            }

            // LembretesCriados is set even when reminders already exist, so the defaults are added
            // at most once. A user who later deletes every reminder does not get them back.
            if (!config.LembretesCriados)
            {
                if (config.Lembretes.Count == 0)
                {
                    for (int i = 0; i < Lembretes.Length; i++)
                    {
                        // Ordem follows the array index, and each row is created in the
                        // configuration's own session.
                        config.Lembretes.Add(new ConfiguracaoLembrete(config.Session)
                        {
                            Ordem = i,
                            Icone = Lembretes[i].Icone,
                            Titulo = Lembretes[i].Titulo,
                            Texto = Lembretes[i].Texto,
                        });
                    }
                }
                config.LembretesCriados = true;
                alterado = true;
            }

            // Runs on every call. A reminder whose trimmed text matches an earlier version of
            // entry i gets entry i's current text, while its title and icon are kept. A null or
            // otherwise edited text matches nothing and stays.
            foreach (var lembrete in config.Lembretes)
            {
                for (int i = 0; i < Lembretes.Length; i++)
                {
                    if (LembretesAnteriores[i].Contains(lembrete.Texto?.Trim()))
                    {
                        lembrete.Texto = Lembretes[i].Texto;
                        alterado = true;
                    }
                }
            }
            return alterado;
        }

        // O formulário nunca mostra uma instalação em branco: sem orientações gravadas,
        // vale o texto do próprio programa.
        public static FormularioOrientacoes Orientacoes(Configuracao? config)
        {
            // Stored texts are used as soon as any one of the three is non-null, even if the
            // others are null. Only a missing or all-null configuration falls back to the
            // constants.
            bool virgem = config is null
                || (config.OrientacaoPauta is null && config.OrientacaoRecomendacoes is null && config.OrientacaoUltimaVisita is null);
            // Stored reminders are sorted by Ordem, and those with both title and text blank are
            // dropped. Until LembretesCriados is set, the built-in list is shown instead.
            return new FormularioOrientacoes
            {
                Pauta = virgem ? OrientacaoPauta : config!.OrientacaoPauta,
                Recomendacoes = virgem ? OrientacaoRecomendacoes : config!.OrientacaoRecomendacoes,
                UltimaVisita = virgem ? OrientacaoUltimaVisita : config!.OrientacaoUltimaVisita,
                Lembretes = config is null || !config.LembretesCriados
                    ? [.. Lembretes]
                    : [.. config.Lembretes.OrderBy(l => l.Ordem).Where(l => !string.IsNullOrWhiteSpace(l.Titulo) || !string.IsNullOrWhiteSpace(l.Texto))
                        .Select(l => new FormularioLembrete { Icone = l.Icone, Titulo = l.Titulo, Texto = l.Texto })],
            };
        }

        // So mexe no que continua como veio no programa: o que o usuario ja escreveu fica.
        public static bool CriarPadrao(Configuracao config)
        {
            // A group is reset to the built-in rows only when Substituir reports it empty or
            // cleared. Meals have no earlier-default table, so they are only filled when the list
            // is empty.
            var sessao = config.Session;
            var alterado = false;

            // Tuple matching uses default equality, so Local must equal the listed text exactly,
            // case included, and Hora must be the same TimeSpan.
            if (Substituir(config.ProgramacaoCampos, CamposAnteriores.Length, c => CamposAnteriores.Contains((c.Dia, c.Hora, c.Local))))
            {
                config.ProgramacaoCampos.AddRange(DiasCampo.Select(dia => new ProgramacaoCampo(sessao) { Dia = dia }));
                alterado = true;
            }

            // A study row matches only if its (Dia, Ordem, Hora) is listed and Publicacao, Local,
            // Publicador and Telefone are all blank.
            if (Substituir(config.ProgramacaoEstudos, EstudosAnteriores.Length * 2,
                e => EstudosAnteriores.Contains((e.Dia, e.Ordem, e.Hora)) && Vazio(e.Publicacao, e.Local, e.Publicador, e.Telefone)))
            {
                // One untimed row per DiasEstudo day for Irmao, then the same for Irma.
                foreach (var pessoa in (ProgramacaoPessoa[])[ProgramacaoPessoa.Irmao, ProgramacaoPessoa.Irma])
                    config.ProgramacaoEstudos.AddRange(DiasEstudo.Select(dia => new ProgramacaoEstudo(sessao) { Pessoa = pessoa, Dia = dia }));
                alterado = true;
            }

            if (Substituir(config.ProgramacaoPastoreios, PastoreiosAnteriores.Length,
                p => PastoreiosAnteriores.Contains((p.Dia, p.Ordem, p.Hora)) && Vazio(p.Comentarios, p.Local, p.Acompanhante, p.Publicador)))
            {
                config.ProgramacaoPastoreios.AddRange(DiasPastoreio.Select(dia => new ProgramacaoPastoreio(sessao) { Dia = dia }));
                alterado = true;
            }

            if (config.ProgramacaoRefeicoes.Count == 0)
            {
                // Every row gets HoraRefeicao, and only the Terca row gets an observation text.
                config.ProgramacaoRefeicoes.AddRange(DiasRefeicao.Select(dia => new ProgramacaoRefeicao(sessao)
                {
                    Dia = dia,
                    Hora = HoraRefeicao,
                    Observacao = dia == DiaSemana.Terca ? "Hospedagem" : null,
                }));
                alterado = true;
            }

            return alterado;
        }

        /// <summary>
        /// True when every text is null, empty or whitespace. With no arguments at all it is also
        /// true.
        /// </summary>
        static bool Vazio(params string?[] textos) => textos.All(string.IsNullOrWhiteSpace);

        // Apaga a lista atual e deixa a instalacao recomecar do programa, mas so quando
        // ela esta vazia ou ainda e igual a um padrao anterior. Assim o que voce escreveu fica intacto.
        static bool Substituir<T>(XPCollection<T> linhas, int quantidade, Func<T, bool> doPadraoAnterior) where T : DevExpress.Persistent.BaseImpl.BaseObject
        {
            // An empty list returns true without deleting, so the caller just adds the defaults. A
            // list is cleared only when its size equals quantidade and every row passes
            // doPadraoAnterior; one extra, missing or edited row keeps the whole list. Rows are
            // copied to a list first, so Delete receives a fixed snapshot.
            if (linhas.Count == 0)
                return true;
            if (linhas.Count != quantidade || !linhas.All(doPadraoAnterior))
                return false;
            linhas.Session.Delete(linhas.ToList());
            return true;
        }

        /// <summary>
        /// True when no field, study or shepherding row of the visit has a Hora. Meals are not
        /// checked, and a visit with no rows at all also returns true.
        /// </summary>
        public static bool SemHorarios(Visita visita)
        {
            return !visita.ProgramacaoCampos.Any(c => c.Hora is not null)
                && !visita.ProgramacaoEstudos.Any(e => e.Hora is not null)
                && !visita.ProgramacaoPastoreios.Any(p => p.Hora is not null);
        }

        /// <summary>
        /// Fills each empty group of a visit from the configuration, or from the built-in days when
        /// the configuration has no rows of that kind. A group that already has rows is left as is.
        /// Returns false with no change when the visit has no Congregacao.
        /// </summary>
        public static bool Aplicar(Visita visita)
        {
            if (visita.Congregacao is null)
                return false;

            var sessao = visita.Session;
            // FindObject with null criteria takes the first Configuracao in the session, or null
            // when there is none. The config?. tests below treat null like a configuration with no
            // rows, because null > 0 is false.
            var config = sessao.FindObject<Configuracao>(null);

            // Its result starts alterado, so merging meals alone already counts as a change.
            bool alterado = UnificarRefeicoes(visita);

            if (visita.ProgramacaoCampos.Count == 0)
            {
                // Only Dia, Hora and Local are copied from template rows. Fallback rows have
                // neither a time nor a local.
                var modelo = config?.ProgramacaoCampos.Count > 0
                    ? Ordenados(config.ProgramacaoCampos).Select(c => (c.Dia, c.Hora, c.Local)).ToList()
                    : DiasCampo.Select(dia => (dia, null as TimeSpan?, (string?)null)).ToList();
                foreach (var (dia, hora, local) in modelo)
                {
                    visita.ProgramacaoCampos.Add(new ProgramacaoCampo(sessao) { Dia = dia, Hora = hora, Local = local });
                }
                alterado = true;
            }

            if (visita.ProgramacaoPastoreios.Count == 0)
            {
                var modelo = config?.ProgramacaoPastoreios.Count > 0
                    ? Ordenados(config.ProgramacaoPastoreios).Select(p => (p.Dia, p.Ordem, p.Hora)).ToList()
                    : DiasPastoreio.Select(d => (d, 0, null as TimeSpan?)).ToList();
                foreach (var (dia, ordem, hora) in modelo)
                {
                    visita.ProgramacaoPastoreios.Add(new ProgramacaoPastoreio(sessao) { Dia = dia, Ordem = ordem, Hora = hora });
                }
                alterado = true;
            }

            // Studies are made per couple: Superintendente always, and Acompanhante only when the
            // visit is Acompanhado. A couple that already has any study row gets nothing new.
            var casais = visita.Acompanhado
                ? new[] { ProgramacaoCasal.Superintendente, ProgramacaoCasal.Acompanhante }
                : new[] { ProgramacaoCasal.Superintendente };
            foreach (var casal in casais)
            {
                if (!visita.ProgramacaoEstudos.Any(e => e.Casal == casal))
                {
                    // From the template, Pessoa, Dia, Ordem, Hora, Publicacao and Local are
                    // copied, while Publicador and Telefone start empty. The fallback gives Irmao
                    // and Irma one untimed row per DiasEstudo day, six in all.
                    var modelo = config?.ProgramacaoEstudos.Count > 0
                        ? Ordenados(config.ProgramacaoEstudos).Select(e => (e.Pessoa, e.Dia, e.Ordem, e.Hora, e.Publicacao, e.Local)).ToList()
                        : [.. new[] { ProgramacaoPessoa.Irmao, ProgramacaoPessoa.Irma }
                            .SelectMany(p => DiasEstudo.Select(dia => (pessoa: p, dia, ordem: 0, hora: (TimeSpan?)null, publicacao: (string?)null, local: (string?)null)))];
                    foreach (var (pessoa, dia, ordem, hora, publicacao, local) in modelo)
                    {
                        visita.ProgramacaoEstudos.Add(new ProgramacaoEstudo(sessao)
                        {
                            Casal = casal,
                            Pessoa = pessoa,
                            Dia = dia,
                            Ordem = ordem,
                            Hora = hora,
                            Publicacao = publicacao,
                            Local = local,
                        });
                    }
                    alterado = true;
                }

                // As refeições ficam só com o casal do superintendente.
                if (casal == ProgramacaoCasal.Superintendente && visita.ProgramacaoRefeicoes.Count == 0)
                {
                    // Superintendente is first in casais, so meals are created in the first pass
                    // and tagged with that couple. Every fallback row gets HoraRefeicao, and the
                    // Terca row also gets an observation.
                    var modelo = config?.ProgramacaoRefeicoes.Count > 0
                        ? Ordenados(config.ProgramacaoRefeicoes).Select(r => (r.Dia, r.Hora, r.Observacao)).ToList()
                        : [.. DiasRefeicao.Select(d => (dia: d, hora: (TimeSpan?)HoraRefeicao,
                            observacao: d == DiaSemana.Terca ? (string?)"Hospedagem" : null))];
                    foreach (var (dia, hora, observacao) in modelo)
                    {
                        visita.ProgramacaoRefeicoes.Add(new ProgramacaoRefeicao(sessao)
                        {
                            Casal = casal,
                            Dia = dia,
                            Hora = hora,
                            Observacao = observacao,
                        });
                    }
                    alterado = true;
                }
            }
            return alterado;
        }

        /// <summary>
        /// Moves every Acompanhante meal onto the Superintendente meal of the same day. Returns
        /// true when there was at least one Acompanhante meal, whether or not its details were
        /// kept.
        /// </summary>
        public static bool UnificarRefeicoes(Visita visita)
        {
            // Snapshot taken first, because rows are reassigned and deleted inside the loop.
            var separadas = visita.ProgramacaoRefeicoes.Where(r => r.Casal == ProgramacaoCasal.Acompanhante).ToList();

            // A meal counts as filled when host, address or phone is non-blank; time and
            // observation do not count.
            static bool Preenchida(ProgramacaoRefeicao r) => !string.IsNullOrWhiteSpace(r.Anfitriao)
                || !string.IsNullOrWhiteSpace(r.Endereco)
                || !string.IsNullOrWhiteSpace(r.Telefone);

            foreach (var refeicao in separadas)
            {
                // The search runs over the live collection. If two Acompanhante meals share a day
                // with no Superintendente meal, the first is reassigned and the second then merges
                // into it.
                var doSuperintendente = visita.ProgramacaoRefeicoes.FirstOrDefault(
                    r => r.Casal == ProgramacaoCasal.Superintendente && r.Dia == refeicao.Dia);
                // With no Superintendente meal that day, the row is kept and only changes couple.
                if (doSuperintendente is null)
                {
                    refeicao.Casal = ProgramacaoCasal.Superintendente;
                    continue;
                }
                // An unfilled Acompanhante row skips straight to the delete below; a filled one is
                // merged first.
                if (Preenchida(refeicao))
                {
                    // Host, phone and address replace the blank Superintendente values together.
                    // The time is taken only when the Superintendente row has none.
                    if (!Preenchida(doSuperintendente))
                    {
                        doSuperintendente.Anfitriao = refeicao.Anfitriao;
                        doSuperintendente.Telefone = refeicao.Telefone;
                        doSuperintendente.Endereco = refeicao.Endereco;
                        doSuperintendente.Hora ??= refeicao.Hora;
                    }
                    else if (!string.Equals(doSuperintendente.Anfitriao?.Trim(), refeicao.Anfitriao?.Trim(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Reached only when both rows are filled and the hosts differ after
                        // trimming, ignoring case by the current culture; matching hosts drop the
                        // Acompanhante details. Example: Observacao "X", host "A", blank address
                        // and phone "P" give "X · Casal acompanhante: A · P".
                        var texto = string.Join(" · ", new[] { refeicao.Anfitriao, refeicao.Endereco, refeicao.Telefone }
                            .Where(t => !string.IsNullOrWhiteSpace(t)));
                        doSuperintendente.Observacao = string.IsNullOrWhiteSpace(doSuperintendente.Observacao)
                            ? $"Casal acompanhante: {texto}"
                            : $"{doSuperintendente.Observacao} · Casal acompanhante: {texto}";
                    }
                }
                // Every Acompanhante row that found a Superintendente meal is deleted here,
                // whether or not its details were kept.
                refeicao.Delete();
            }
            return separadas.Count > 0;
        }

        /// <summary>
        /// Parses the HoraAntiga text of studies, meals and shepherding rows. Returns how many rows
        /// had a non-blank HoraAntiga.
        /// </summary>
        public static int MigrarHorarios(IEnumerable<ProgramacaoEstudo> estudos, IEnumerable<ProgramacaoRefeicao> refeicoes, IEnumerable<ProgramacaoPastoreio> pastoreios)
        {
            int convertidos = 0;

            // Horario.Ler splits the text into a time and a leftover. The leftover goes in front
            // of the row's text field, and the caller clears HoraAntiga only when this returns
            // true.
            bool Converter(string? antiga, Action<TimeSpan?> hora, Func<string?> texto, Action<string?> definirTexto)
            {
                if (string.IsNullOrWhiteSpace(antiga))
                    return false;
                var (h, resto) = Horario.Ler(antiga);
                hora(h);
                definirTexto(Juntar(resto, texto()));
                convertidos++;
                return true;
            }

            foreach (var estudo in estudos)
            {
                // Hora ??= keeps a time already set, so the parsed time only fills rows with no
                // Hora. The leftover joins Local.
                if (Converter(estudo.HoraAntiga, h => estudo.Hora ??= h, () => estudo.Local, t => estudo.Local = t))
                {
                    estudo.HoraAntiga = null;
                }
            }
            foreach (var refeicao in refeicoes)
            {
                if (Converter(refeicao.HoraAntiga, h => refeicao.Hora ??= h, () => refeicao.Observacao, t => refeicao.Observacao = t))
                {
                    refeicao.HoraAntiga = null;
                }
            }
            foreach (var pastoreio in pastoreios)
            {
                if (Converter(pastoreio.HoraAntiga, h => pastoreio.Hora ??= h, () => pastoreio.Comentarios, t => pastoreio.Comentarios = t))
                {
                    pastoreio.HoraAntiga = null;
                }
            }
            return convertidos;
        }

        /// <summary>
        /// Puts the leftover first. A blank leftover returns the existing text unchanged, a blank
        /// existing text returns the leftover, and "A" with "B" gives "A · B".
        /// </summary>
        static string? Juntar(string? resto, string? atual)
            => string.IsNullOrWhiteSpace(resto) ? atual
                : string.IsNullOrWhiteSpace(atual) ? resto
                : $"{resto} · {atual}";

        // O horário foi separado da região de atendimento. Dois turnos no mesmo dia viram
        // duas linhas, já que cada uma tem o seu próprio horário e o seu próprio local.
        public static int MigrarTurnos(IEnumerable<ProgramacaoCampo> campos)
        {
            // Every row passed in is counted, including rows with no shift data. The result is
            // therefore the number of rows processed, not rows created.
            int criadas = 0;
            // The input is copied to a list first, so rows created inside the loop are not
            // visited.
            foreach (var campo in campos.ToList())
            {
                // A shift is kept when it has a time or non-blank text, where text is the parse
                // leftover joined with the shift's local. A time in the dedicated field wins over
                // one parsed from the shift text.
                var turnos = new[]
                {
                    Ir(campo.TurnoManhaHora, campo.TurnoManhaTexto, campo.TurnoManhaLocal),
                    Ir(campo.TurnoTardeHora, campo.TurnoTardeTexto, campo.TurnoTardeLocal),
                }.Where(t => t.Hora is not null || !string.IsNullOrWhiteSpace(t.Texto)).ToList();

                // The first kept shift, morning when present, overwrites the row's own Hora and
                // Local, even with a null Hora. With no kept shifts, Hora and Local stay
                // unchanged.
                if (turnos.Count > 0)
                {
                    (campo.Hora, campo.Local) = turnos[0];
                }
                // Each further shift becomes a new row with the same Configuracao, Visita and Dia.
                // The object is not kept in a variable and is tied in only through those
                // references.
                foreach (var (hora, texto) in turnos.Skip(1))
                {
                    _ = new ProgramacaoCampo(campo.Session)
                    {
                        Configuracao = campo.Configuracao,
                        Visita = campo.Visita,
                        Dia = campo.Dia,
                        Hora = hora,
                        Local = texto,
                    };
                }

                // All six shift fields are cleared for every row. A second run finds no shifts and
                // leaves Hora and Local alone.
                campo.TurnoManhaHora = campo.TurnoTardeHora = null;
                campo.TurnoManhaTexto = campo.TurnoTardeTexto = campo.TurnoManhaLocal = campo.TurnoTardeLocal = null;
                criadas++;
            }
            return criadas;
        }

        /// <summary>
        /// Takes the stored time, or else the time parsed from the shift text. The text is the
        /// parse leftover followed by the shift's local.
        /// </summary>
        static (TimeSpan? Hora, string Texto) Ir(TimeSpan? hora, string? texto, string? local)
        {
            var (outroHora, outroResto) = Horario.Ler(texto);
            return (hora ?? outroHora, Juntar(outroResto, local)!);
        }

        static bool Vazio(string? texto) => string.IsNullOrWhiteSpace(texto);

        /// <summary>
        /// Re-pairs every group of a visit with the configuration. Template times overwrite visit
        /// times only when the template has one, texts are filled only where the visit is blank,
        /// and unpaired visit rows are deleted only when the predicate finds nothing entered.
        /// Unlike Aplicar, it neither checks Congregacao nor reports changes.
        /// </summary>
        public static void Atualizar(Visita visita, Configuracao config)
        {
            var sessao = visita.Session;
            // Merging first leaves only Superintendente meals. The meal sync below does not filter
            // by couple and creates its new rows as Superintendente.
            UnificarRefeicoes(visita);

            // Field rows pair by Dia. A leftover row survives only when its Local is non-blank.
            Sincronizar<ProgramacaoCampo>(visita.ProgramacaoCampos, config.ProgramacaoCampos, c => c.Dia, Ordenados,
                () => Incluir(visita.ProgramacaoCampos, new ProgramacaoCampo(sessao)),
                (p, c) =>
                {
                    c.Dia = p.Dia;
                    c.Hora = p.Hora ?? c.Hora;
                    if (Vazio(c.Local))
                        c.Local = p.Local;
                },
                c => !Vazio(c.Local));

            // Shepherding rows pair by Dia and take Ordem from the template. A leftover survives
            // if any of Acompanhante, Local, Publicador or Comentarios is set.
            Sincronizar<ProgramacaoPastoreio>(visita.ProgramacaoPastoreios, config.ProgramacaoPastoreios, p => p.Dia, Ordenados,
                () => Incluir(visita.ProgramacaoPastoreios, new ProgramacaoPastoreio(sessao)),
                (p, v) =>
                {
                    v.Dia = p.Dia;
                    v.Ordem = p.Ordem;
                    v.Hora = p.Hora ?? v.Hora;
                },
                v => !Vazio(v.Acompanhante) || !Vazio(v.Local) || !Vazio(v.Publicador) || !Vazio(v.Comentarios));

            var casais = visita.Acompanhado
                ? new[] { ProgramacaoCasal.Superintendente, ProgramacaoCasal.Acompanhante }
                : new[] { ProgramacaoCasal.Superintendente };
            foreach (var casal in casais)
            {
                // Each couple syncs its own rows against the same template, keyed by the (Pessoa,
                // Dia) tuple. The boxed value tuple compares by its parts, so equal pairs share
                // one lookup group. A leftover survives only with Publicador or Telefone set.
                Sincronizar<ProgramacaoEstudo>(visita.ProgramacaoEstudos.Where(e => e.Casal == casal), config.ProgramacaoEstudos,
                    e => (e.Pessoa, e.Dia), Ordenados,
                    () => Incluir(visita.ProgramacaoEstudos, new ProgramacaoEstudo(sessao) { Casal = casal }),
                    (p, e) =>
                    {
                        e.Pessoa = p.Pessoa;
                        e.Dia = p.Dia;
                        e.Ordem = p.Ordem;
                        e.Hora = p.Hora ?? e.Hora;
                        if (Vazio(e.Publicacao))
                            e.Publicacao = p.Publicacao;
                        if (Vazio(e.Local))
                            e.Local = p.Local;
                    },
                    e => !Vazio(e.Publicador) || !Vazio(e.Telefone));
            }

            // Meals pair by Dia. A leftover survives when host, phone or address is set.
            Sincronizar<ProgramacaoRefeicao>(visita.ProgramacaoRefeicoes, config.ProgramacaoRefeicoes, r => r.Dia, Ordenados,
                () => Incluir(visita.ProgramacaoRefeicoes, new ProgramacaoRefeicao(sessao) { Casal = ProgramacaoCasal.Superintendente }),
                (p, r) =>
                {
                    r.Dia = p.Dia;
                    r.Hora = p.Hora ?? r.Hora;
                    if (Vazio(r.Observacao))
                        r.Observacao = p.Observacao;
                },
                r => !Vazio(r.Anfitriao) || !Vazio(r.Telefone) || !Vazio(r.Endereco));
        }

        /// <summary>
        /// Adds the row to the visit collection and returns it, so it can serve as the nova factory
        /// of Sincronizar.
        /// </summary>
        static T Incluir<T>(ICollection<T> lista, T item)
        {
            lista.Add(item);
            return item;
        }

        // Copia o modelo da configuração para a visita, grupo a grupo, reaproveitando as
        // linhas que já existem; as que sobram só saem se estiverem vazias.
        static void Sincronizar<T>(IEnumerable<T> daVisita, IEnumerable<T> padrao, Func<T, object> grupo, Func<IEnumerable<T>, IEnumerable<T>> ordenar, Func<T> nova, Action<T, T> copiar, Func<T, bool> preenchida)
            where T : DevExpress.Persistent.BaseImpl.BaseObject
        {
            // An empty template returns at once and leaves the visit rows untouched, deletions
            // included.
            var modelo = ordenar(padrao).ToList();
            if (modelo.Count == 0)
                return;
            // Visit rows are sorted in the template's order and snapshotted before any row is
            // added. Created rows are therefore never in atuais and cannot be deleted below.
            var atuais = ordenar(daVisita).ToList();
            var porGrupo = atuais.ToLookup(grupo);
            var usadas = new HashSet<T>();
            // GroupBy keeps the template order, so within a group the i-th template row fills the
            // i-th existing visit row. Example: if the Quarta template has two rows and the visit
            // has three, two are updated and the third is deleted if not filled; with one visit
            // row, one is updated and one created.
            foreach (var grupos in modelo.GroupBy(grupo))
            {
                var existentes = porGrupo[grupos.Key].ToList();
                int indice = 0;
                foreach (var origem in grupos)
                {
                    var destino = indice < existentes.Count ? existentes[indice] : nova();
                    indice++;
                    copiar(origem, destino);
                    usadas.Add(destino);
                }
            }
            // Unpaired visit rows, including rows of a group absent from the template, are deleted
            // only when preenchida is false.
            foreach (var linha in atuais.Where(l => !usadas.Contains(l) && !preenchida(l)))
                linha.Delete();
        }

        /// <summary>
        /// Day offset from the visit start: the enum value plus 5, modulo 7. A value of 2 gives 0,
        /// and a value of 3 gives 1. Every Ordenados overload orders days by this offset.
        /// </summary>
        public static int Ordem(DiaSemana dia)
            => (int)(dia + 5) % 7;

        public static DateTime Data(Visita visita, DiaSemana dia)
        {
            // The visit date counts as offset 0, so a day with offset 3 falls three calendar days
            // later. The time part of Data is dropped.
            return visita.Data.Date.AddDays(Ordem(dia));
        }

        /// <summary>
        /// A missing time sorts as TimeSpan.MaxValue, so untimed rows come after timed rows of the
        /// same day.
        /// </summary>
        static TimeSpan Hora(TimeSpan? hora) => hora ?? TimeSpan.MaxValue;

        public static IEnumerable<ProgramacaoCampo> Ordenados(IEnumerable<ProgramacaoCampo> itens)
            => itens.OrderBy(i => Ordem(i.Dia)).ThenBy(i => Hora(i.Hora));

        /// <summary>
        /// Orders by Casal, Pessoa, day offset and Ordem, comparing the enums by value. Sincronizar
        /// pairs study rows in this order.
        /// </summary>
        public static IEnumerable<ProgramacaoEstudo> Ordenados(IEnumerable<ProgramacaoEstudo> itens)
            => itens.OrderBy(i => i.Casal).ThenBy(i => i.Pessoa).ThenBy(i => Ordem(i.Dia)).ThenBy(i => i.Ordem);

        /// <summary>
        /// Meals sort by Casal, then day offset; time takes no part.
        /// </summary>
        public static IEnumerable<ProgramacaoRefeicao> Ordenados(IEnumerable<ProgramacaoRefeicao> itens)
            => itens.OrderBy(i => i.Casal).ThenBy(i => Ordem(i.Dia));

        /// <summary>
        /// Shepherding rows sort by day offset, then Ordem.
        /// </summary>
        public static IEnumerable<ProgramacaoPastoreio> Ordenados(IEnumerable<ProgramacaoPastoreio> itens)
            => itens.OrderBy(i => Ordem(i.Dia)).ThenBy(i => i.Ordem);
    }
}
