/*
 * Merges two Irmao records. Every persistent reference and many-to-many link to the removed record
 * is moved to the kept one, the kept record's missing values are filled from the other, and the
 * removed record is deleted. References are found through XPO class metadata, so any persistent
 * class referring to Irmao is covered.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System.Collections;

namespace CircuitManager.Module.Helpers;

public static class MesclagemPessoas {
    /// <summary>
    /// Funde duas pessoas no objeto persistente, encontrando as associacoes por metadados.
    /// </summary>
    public static Int32 Mesclar (Session session, Irmao? manter, Irmao? remover) {
        // Null or identical arguments change nothing and return zero.
        if (manter == null || remover == null || manter == remover) return 0;
        var pessoa = session.GetClassInfo<Irmao>();
        var atualizados = 0;
        foreach (XPClassInfo classe in session.Dictionary.Classes.Cast<XPClassInfo>().Where(c => c.IsPersistent && c.ClassType != null))
        foreach (XPMemberInfo membro in classe.PersistentProperties.Cast<XPMemberInfo>()
            .Where(m => m.ReferenceType != null && m.ReferenceType.IsAssignableTo(pessoa) && ReferenceEquals(m.Owner, classe))) {
            // Matches are copied to a list before any reference changes.
            var objetos = new XPCollection(session, classe, new BinaryOperator(membro.Name, remover)).Cast<Object>().ToList();
            foreach (var objeto in objetos) {
                // A reference from the kept record to the removed one is cleared instead of
                // pointing at itself. If manter's PessoaConjuge was remover, it becomes null.
                membro.SetValue(objeto, objeto == manter ? null : manter);
                atualizados++;
                }
            }
        // If manter already has an item, that item is only unlinked from remover and is not
        // counted.
        foreach (XPMemberInfo colecao in pessoa.CollectionProperties.Cast<XPMemberInfo>().Where(m => m.IsManyToMany)) {
            var origem = (IList)colecao.GetValue(remover)!;
            var destino = (IList)colecao.GetValue(manter)!;
            foreach (var objeto in origem.Cast<Object>().ToList()) {
                if (!destino.Contains(objeto)) {
                    destino.Add(objeto);
                    atualizados++;
                    }
                origem.Remove(objeto);
                }
            }
        // The count covers reassigned references and added links, not the fields filled here.
        CompletarDados(manter, remover);
        remover.Delete();
        return atualizados;
        }

    /// <summary>
    /// Mantem o registro principal, mas aproveita apenas valores ausentes do secundario.
    /// Dados conflitantes nao sao sobrescritos automaticamente.
    /// </summary>
    static void CompletarDados (Irmao manter, Irmao remover) {
        if (manter.ImportId == Guid.Empty) manter.ImportId = remover.ImportId;
        // Taking the other Congregacao also marks the kept record as belonging to the circuit.
        if (manter.Congregacao == null && remover.Congregacao != null) {
            manter.Origem = OrigemPessoa.Circuito;
            manter.Congregacao = remover.Congregacao;
            }
        manter.CongregacaoExterna = OuAtual(manter.CongregacaoExterna, remover.CongregacaoExterna);
        manter.CircuitoExterno = OuAtual(manter.CircuitoExterno, remover.CircuitoExterno);
        manter.NomeReduzido = OuAtual(manter.NomeReduzido, remover.NomeReduzido);
        manter.Avaliacao = OuAtual(manter.Avaliacao, remover.Avaliacao);
        manter.Comentarios = OuAtual(manter.Comentarios, remover.Comentarios);
        manter.Observacoes = OuAtual(manter.Observacoes, remover.Observacoes);
        manter.PotencialComentario = OuAtual(manter.PotencialComentario, remover.PotencialComentario);
        // A year up to 1900 counts as unset. A default DateTime is replaced by the other date,
        // even when that one is unset too.
        manter.DataNascimento = Antiga(manter.DataNascimento, remover.DataNascimento);
        manter.DataBatismo = Antiga(manter.DataBatismo, remover.DataBatismo);
        manter.DataDesignacao = Antiga(manter.DataDesignacao, remover.DataDesignacao);
        manter.DataPioneiro = Antiga(manter.DataPioneiro, remover.DataPioneiro);
        // Flags are combined with OR, so a role held by either record is kept.
        manter.Pioneiro |= remover.Pioneiro;
        manter.PioneiroEspecial |= remover.PioneiroEspecial;
        manter.Anciao |= remover.Anciao;
        manter.Servo |= remover.Servo;
        manter.OradorAssembleia |= remover.OradorAssembleia;
        if (manter.PessoaConjuge == null) {
            manter.PessoaConjuge = ReferenceEquals(remover.PessoaConjuge, manter) ? null : remover.PessoaConjuge;
            }
        // Contact details merge only when both records have a Contato.
        if (manter.Contato != null && remover.Contato != null) {
            manter.Contato.Telefone1 = OuAtual(manter.Contato.Telefone1, remover.Contato.Telefone1);
            manter.Contato.Telefone2 = OuAtual(manter.Contato.Telefone2, remover.Contato.Telefone2);
            manter.Contato.Email = OuAtual(manter.Contato.Email, remover.Contato.Email);
            manter.Contato.EmailPessoal = OuAtual(manter.Contato.EmailPessoal, remover.Contato.EmailPessoal);
            manter.Contato.WhatsApp |= remover.Contato.WhatsApp;
            }
        }

    /// <summary>
    /// Whitespace-only text counts as missing.
    /// </summary>
    static String? OuAtual (String? atual, String? outro) => String.IsNullOrWhiteSpace(atual) ? outro : atual;

    static DateTime Antiga (DateTime atual, DateTime outra) => atual.Year <= 1900 ? outra : atual;
    }
