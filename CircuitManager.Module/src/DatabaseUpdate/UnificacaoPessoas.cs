using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Painel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.BaseImpl;

namespace CircuitManager.Module.DatabaseUpdate;

/// <summary>
/// Junta, num unico <see cref="Irmao"/>, as pessoas que o modelo antigo repetia.
/// </summary>
/// <remarks>
/// <para>
/// Antes, cada referencia que uma escola punha ficava em uma tabela propria: Aluno, Instrutor,
/// Designado... E a mesma pessoa chegava, assim, varias vezes. Agora tudo mora na mesma tabela.
/// </para>
/// <para>
/// Esta rotina cria cada uma dessas pessoas uma unica vez, liga cada referencia a ela e, por fim,
/// gera os registros de viajante a partir do que ja esta informado na tela de Circuitos e da
/// estrutura de assembleia.
/// </para>
/// </remarks>
public static class UnificacaoPessoas {
    public static void Unificar(IObjectSpace objectSpace) {
        var ativo = objectSpace.FirstOrDefault<Circuito>(c => c.Ativo);
        // Circuits are filled in before the list below is read, because every later match only
        // looks at people of the same circuit. A person with no congregation circuit falls back to
        // the active circuit.
        foreach (var irmao in objectSpace.GetObjects<Irmao>(CriteriaOperator.Parse("Circuito Is Null"))) {
            irmao.Circuito = irmao.Congregacao?.Circuito ?? ativo;
        }
        // Ja consideradas, de proposito, as pessoas que esta mesma rotina acaba de criar.
        var irmaos = objectSpace.GetObjects<Irmao>().ToList();
        // The key pairs the old record with the circuit, so one old record used by schools of two
        // circuits becomes two people, one per circuit. A null circuit is keyed as Guid.Empty.
        var pessoas = new Dictionary<(Guid Pioneiro, Guid Circuito), Irmao>();

        Irmao Pessoa(Pioneiro pioneiro, Circuito circuitoDaEscola) {
            if (pioneiro == null) {
                return null;
            }
            var congregacao = pioneiro.Congregacao;
            // The school's circuit wins, then the circuit of the person already linked, then the
            // congregation's circuit, then the active one.
            var circuito = circuitoDaEscola ?? pioneiro.Pessoa?.Circuito ?? congregacao?.Circuito ?? ativo;
            if (pessoas.TryGetValue((pioneiro.Oid, circuito?.Oid ?? Guid.Empty), out var ja)) {
                return ja;
            }
            // An existing link is reused only when it is in the circuit being resolved. Otherwise
            // a person in the other circuit is found or created.
            if (pioneiro.Pessoa != null && pioneiro.Pessoa.Circuito == circuito) {
                return pessoas[(pioneiro.Oid, circuito?.Oid ?? Guid.Empty)] = pioneiro.Pessoa;
            }
            // Matching is limited to the resolved circuit, so equal names or e-mails in another
            // circuit never merge.
            var irmao = Encontrar(irmaos.Where(i => i.Circuito == circuito).ToList(), pioneiro);
            if (irmao == null) {
                irmao = objectSpace.CreateObject<Irmao>();
                irmao.Nome = pioneiro.Nome;
                irmao.NomeReduzido = pioneiro.NomeReduzido;
                irmao.ImportId = pioneiro.ImportId;
                irmao.Irma = pioneiro.Irma;
                irmao.Anciao = pioneiro.Anciao;
                irmao.Servo = pioneiro.Servo;
                // The congregation is set only when it is in use, meaning it has members or at
                // least one visit. Otherwise the person is marked as from another circuit and
                // keeps only the congregation name as text.
                if (congregacao != null && congregacao.Circuito == circuito && (congregacao.Irmaos.Count > 0 || TemVisita(objectSpace, congregacao))) {
                    irmao.Congregacao = congregacao;
                } else {
                    irmao.Origem = OrigemPessoa.OutroCircuito;
                    irmao.CongregacaoExterna = congregacao?.Nome;
                }
                irmao.Circuito = circuito;
                irmaos.Add(irmao);
            }
            // This also runs for a person who was matched rather than created. It only fills blank
            // fields, so data the person already has is kept.
            CopiarContato(pioneiro.Contato, irmao.Contato);
            if (pioneiro.PioneiroEspecial) {
                irmao.PioneiroEspecial = true;
            } else {
                irmao.Pioneiro = true;
            }
            if (irmao.ImportId == Guid.Empty) {
                irmao.ImportId = pioneiro.ImportId;
            }
            // The first person linked stays the link. Later circuits do not overwrite it.
            pioneiro.Pessoa ??= irmao;
            return pessoas[(pioneiro.Oid, circuito?.Oid ?? Guid.Empty)] = irmao;
        }

        foreach (var escola in objectSpace.GetObjects<TurmaPioneiro>(CriteriaOperator.Parse("AlunoAntigo Is Not Null"))) {
            // A new reference that is already set is kept. The old one is always cleared, so a
            // second run finds nothing left to convert.
            escola.Aluno ??= Pessoa(escola.AlunoAntigo, escola.Turma?.Escola?.Circuito);
            escola.AlunoAntigo = null;
        }
        foreach (var turma in objectSpace.GetObjects<Turma>(CriteriaOperator.Parse("InstrutorAAntigo Is Not Null Or InstrutorBAntigo Is Not Null"))) {
            turma.InstrutorA ??= Pessoa(turma.InstrutorAAntigo, turma.Escola?.Circuito);
            turma.InstrutorB ??= Pessoa(turma.InstrutorBAntigo, turma.Escola?.Circuito);
            turma.InstrutorAAntigo = turma.InstrutorBAntigo = null;
        }
        foreach (var designacao in objectSpace.GetObjects<TurmaDesignacao>(CriteriaOperator.Parse(
            "Designado1Antigo Is Not Null Or Ajudante1Antigo Is Not Null Or Designado2Antigo Is Not Null Or Ajudante2Antigo Is Not Null"))) {
            var circuito = designacao.Turma?.Escola?.Circuito;
            // The person already linked on the old enrollment wins over resolving its old record
            // again, which keeps the assignment and the enrollment on the same person.
            designacao.Designado1 ??= designacao.Designado1Antigo?.Aluno ?? Pessoa(designacao.Designado1Antigo?.AlunoAntigo, circuito);
            designacao.Ajudante1 ??= designacao.Ajudante1Antigo?.Aluno ?? Pessoa(designacao.Ajudante1Antigo?.AlunoAntigo, circuito);
            designacao.Designado2 ??= designacao.Designado2Antigo?.Aluno ?? Pessoa(designacao.Designado2Antigo?.AlunoAntigo, circuito);
            designacao.Ajudante2 ??= designacao.Ajudante2Antigo?.Aluno ?? Pessoa(designacao.Ajudante2Antigo?.AlunoAntigo, circuito);
            designacao.Designado1Antigo = designacao.Ajudante1Antigo = designacao.Designado2Antigo = designacao.Ajudante2Antigo = null;
        }
        // These are old records that no school reference reached. With no school circuit, they
        // resolve through their own link, their congregation or the active circuit.
        foreach (var esp2 in objectSpace.GetObjects<Pioneiro>(CriteriaOperator.Parse("Pessoa Is Null"))) {
            if (esp2.Pessoa == null) {
                Pessoa(esp2, null);
            }
        }
        // This runs after every old record has a person, so the overseer name match below can
        // reuse those people.
        foreach (var circuito in objectSpace.GetObjects<Circuito>()) {
            CriarViajantes(objectSpace, circuito, irmaos);
        }
        AjustarRelatorios(objectSpace);
    }

    private static bool TemVisita(IObjectSpace objectSpace, Congregacao congregacao) {
        return objectSpace.GetObjectsCount(typeof(Visita), CriteriaOperator.Parse("Congregacao = ?", congregacao)) > 0;
    }

    private static Irmao Encontrar(List<Irmao> irmaos, Pioneiro pioneiro) {
        // Primeiro, a identidade que a base antiga ja trazia de origem.
        if (pioneiro.ImportId != Guid.Empty) {
            var porOrigem = irmaos.FirstOrDefault(i => i.ImportId == pioneiro.ImportId);
            if (porOrigem != null) {
                return porOrigem;
            }
        }
        var email = pioneiro.Contato?.Email;
        var pessoal = pioneiro.Contato?.EmailPessoal;
        var porEmail = irmaos.FirstOrDefault(i =>
            (Igual(email, i.Contato?.Email) || Igual(pessoal, i.Contato?.EmailPessoal)));
        if (porEmail != null) {
            return porEmail;
        }
        // Por nome e pela congregacao tambem: dois irmaos podem ter o mesmo nome em
        // congregacoes diferentes.
        var nome = PainelPortatil.ChaveNome(pioneiro.Nome);
        // A name that reduces to an empty key never matches by name, which avoids merging unnamed
        // records.
        if (nome.Length == 0) {
            return null;
        }
        // Congregations are compared as objects for members and by name for people from another
        // circuit.
        return irmaos.FirstOrDefault(i => PainelPortatil.ChaveNome(i.Nome) == nome &&
            (i.Congregacao != null ? i.Congregacao == pioneiro.Congregacao
                : i.CongregacaoExterna == pioneiro.Congregacao?.Nome));
    }

    internal static bool Igual(string a, string b) {
        // A blank first value never matches. Two records with empty e-mails are therefore not
        // treated as the same person.
        return !string.IsNullOrWhiteSpace(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static void CopiarContato(Contato de, Contato para) {
        if (de == null || para == null) {
            return;
        }
        para.Telefone1 = Ou(para.Telefone1, de.Telefone1);
        para.Telefone2 = Ou(para.Telefone2, de.Telefone2);
        para.WhatsApp |= de.WhatsApp;
        para.Email = Ou(para.Email, de.Email);
        para.EmailPessoal = Ou(para.EmailPessoal, de.EmailPessoal);

        static string Ou(string atual, string novo) => string.IsNullOrWhiteSpace(atual) ? novo : atual;
    }

    private static void CriarViajantes(IObjectSpace objectSpace, Circuito circuito, List<Irmao> irmaos) {
        Irmao Pessoa(string nome, bool irma, string nomeReduzido) {
            if (string.IsNullOrWhiteSpace(nome)) {
                return null;
            }
            var mesmoCircuito = irmaos.Where(i => i.Circuito == circuito).ToList();
            // Any overseer already created for this circuit with the same sex is reused, whatever
            // its name. This keeps reruns from adding duplicates.
            var existente = mesmoCircuito.FirstOrDefault(i => i.Origem == OrigemPessoa.Viajante && i.Irma == irma);
            if (existente != null) {
                return existente;
            }
            var chave = PainelPortatil.ChaveNome(nome);
            var irmao = mesmoCircuito.FirstOrDefault(i => PainelPortatil.ChaveNome(i.Nome) == chave);
            if (irmao == null) {
                irmao = objectSpace.CreateObject<Irmao>();
                irmao.Nome = nome.Trim();
                if (!string.IsNullOrWhiteSpace(nomeReduzido)) {
                    irmao.NomeReduzido = nomeReduzido.Trim();
                }
                irmao.Irma = irma;
                irmao.Circuito = circuito;
                irmaos.Add(irmao);
            }
            irmao.Origem = OrigemPessoa.Viajante;
            if (!irma) {
                // The elder and assembly speaker flags are set only for the brother, never for the
                // wife.
                irmao.Anciao = true;
                irmao.OradorAssembleia = true;
            }
            return irmao;
        }

        var superintendente = Pessoa(circuito.SupteCircuito, irma: false, circuito.NomeReduzido);
        var esposa = Pessoa(circuito.Esposa, irma: true, nomeReduzido: null);
        if (superintendente != null && esposa != null) {
            // An existing spouse is never replaced. The pair is linked only when both names are
            // present.
            superintendente.PessoaConjuge ??= esposa;
            esposa.PessoaConjuge ??= superintendente;
        }
    }

    // O layout salvo dos relatorios da Escola ainda le a congregacao de aluno/instrutor/designado
    // pelo caminho antigo (Aluno.Congregacao.Nome); estas trocas o levam ao caminho novo
    // (PessoaX.CongregacaoNome).
    private static readonly (string De, string Para)[] Trocas = BuildTrocas();

    private static (string De, string Para)[] BuildTrocas() {
        var trocas = new List<(string De, string Para)>();
        foreach (var papel in new[] { "Designado1", "Ajudante1", "Designado2", "Ajudante2" }) {
            // Tinha de vir antes de qualquer outra coisa: na expressao que amarra cada designacao
            // a sua pessoa (".Aluno.Oid = Pessoa3.Oid") ela e a parte que sobra para trocar depois.
            trocas.Add(("[" + papel + "].[Aluno].", "[" + papel + "]."));
            trocas.Add((papel + ".Aluno.", papel + "."));
        }
        foreach (var pessoa in new[] { "Aluno", "InstrutorA", "InstrutorB", "Designado1", "Ajudante1", "Designado2", "Ajudante2" }) {
            // Na liga entre relatorios, a congregacao aparece com 3 partes; o resto do SQL, com 2.
            // Por isso as duas formas.
            trocas.Add(("[" + pessoa + "].[Congregacao].[Nome]", "[" + pessoa + "].[CongregacaoNome]"));
            trocas.Add((pessoa + ".Congregacao.Nome", pessoa + ".CongregacaoNome"));
        }
        return trocas.ToArray();
    }

    public static string AjustarLayout(string layout) {
        // Replacements are applied in array order, each on the result of the one before. For
        // example, "Designado1.Aluno.Congregacao.Nome" becomes "Designado1.Congregacao.Nome" and
        // then "Designado1.CongregacaoNome".
        var novo = Trocas.Aggregate(layout, (texto, t) => texto.Replace(t.De, t.Para));
        // Null means nothing matched, so the caller can skip writing the layout.
        return novo == layout ? null : novo;
    }

    /// <summary>
    /// Para cada relatorio cujo tipo de dados pertence a Escola (".ESP."), reescreve o layout salvo
    /// trocando o caminho antigo pelo novo. Onde nada bate, o layout fica intacto.
    /// </summary>
    private static void AjustarRelatorios(IObjectSpace objectSpace) {
        // Only reports whose data type name contains ".ESP." are touched. Reports without a type
        // name are skipped.
        foreach (var relatorio in objectSpace.GetObjects<ReportDataV2>().Where(r => r.DataTypeName?.Contains(".ESP.", StringComparison.Ordinal) == true)) {
            var layout = ((IReportDataV2)relatorio).Content;
            if (layout == null || layout.Length == 0) {
                continue;
            }
            // The layout is read and written back as UTF-8 text, and it is written only when a
            // replacement changed it.
            var ajustado = AjustarLayout(Encoding.UTF8.GetString(layout));
            if (ajustado != null) {
                ((IReportDataV2Writable)relatorio).SetContent(Encoding.UTF8.GetBytes(ajustado));
            }
        }
    }
}
