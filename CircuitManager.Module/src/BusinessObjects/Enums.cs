/*
 * Shared enums for event kinds, document kinds, person and couple roles, weekdays, refunds, person
 * origin, midweek meeting sections, recommendations, email commands and reminder icons. The file
 * also holds the IProgramacaoDia interface, which exposes a DiaSemana. Members with XafDisplayName
 * show a Portuguese caption in the UI.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;

namespace CircuitManager.Module.BusinessObjects
{
    public enum EventType
    {
        [XafDisplayName("Visita")]
        Visita,
        [XafDisplayName("Assembleia")]
        Assembleia,
        [XafDisplayName("Reunião com os Pioneiros")]
        ReuniaoPioneiros,
        [XafDisplayName("Escola de Pioneiros")]
        EscolaPioneiros,
        [XafDisplayName("Congresso")]
        Congresso,
        [XafDisplayName("Escola do Ministério do Reino")]
        EscolaMinisterio
    }

    /// <summary>
    /// Unlike most enums in this file, it carries no display captions.
    /// </summary>
    public enum DocumentType
    {
        Report,
        Dashboard,
        Carta,
        Email
    }

    public enum ProgramacaoPessoa
    {
        [XafDisplayName("Irmão")]
        Irmao,
        [XafDisplayName("Irmã")]
        Irma
    }

    public enum ProgramacaoCasal
    {
        [XafDisplayName("Superintendente")]
        Superintendente,

        [XafDisplayName("Casal acompanhante")]
        Acompanhante
    }

    /// <summary>
    /// Members run from Domingo at 0 to Sabado at 6, the same order and values as System.DayOfWeek,
    /// so a cast between the two keeps the day.
    /// </summary>
    public enum DiaSemana
    {
        [XafDisplayName("Domingo")]
        Domingo,
        [XafDisplayName("Segunda-feira")]
        Segunda,
        [XafDisplayName("Terça-feira")]
        Terca,
        [XafDisplayName("Quarta-feira")]
        Quarta,
        [XafDisplayName("Quinta-feira")]
        Quinta,
        [XafDisplayName("Sexta-feira")]
        Sexta,
        [XafDisplayName("Sábado")]
        Sabado
    }

    public enum Reembolso
    {
        Nenhum,
        Solicitado,
        Recebido
    }

    /// <summary>
    /// Lets code read the weekday of any implementing schedule item without knowing its concrete
    /// type.
    /// </summary>
    public interface IProgramacaoDia 
    {
        DiaSemana Dia { get; }
    }

    /// <summary>
    /// The Circuito and OutroCircuito names appear as text inside the criteria in
    /// EscolaPioneiroPessoas, so renaming either member breaks those filters. Viajante matches
    /// neither origin test in Aluno but passes the Origem &lt;&gt; Circuito test in Instrutor.
    /// </summary>
    public enum OrigemPessoa
    {
        [XafDisplayName("Do circuito")]
        Circuito,
        [XafDisplayName("De outro circuito")]
        OutroCircuito,
        [XafDisplayName("Superintendente de circuito / esposa")]
        Viajante
    }

    /// <summary>
    /// Starts at 1, so Tesouros is 1, Ministerio 2 and VidaCrista 3, and 0 matches no member.
    /// </summary>
    public enum SecaoMeioSemana
    {
        [XafDisplayName("Tesouros da Palavra de Deus")]
        Tesouros = 1,
        [XafDisplayName("Faça seu melhor no ministério")]
        Ministerio,
        [XafDisplayName("Nossa vida cristã")]
        VidaCrista
    }

    /// <summary>
    /// Holds the same values as DiaSemana and System.DayOfWeek, Sunday 0 through Saturday 6, but
    /// with English member names.
    /// </summary>
    public enum EventDayOfWeek
    {
        [XafDisplayName("Domingo")]
        Sunday,
        [XafDisplayName("Segunda-feira")]
        Monday,
        [XafDisplayName("Terça-feira")]
        Tuesday,
        [XafDisplayName("Quarta-feira")]
        Wednesday,
        [XafDisplayName("Quinta-feira")]
        Thursday,
        [XafDisplayName("Sexta-feira")]
        Friday,
        [XafDisplayName("Sábado")]
        Saturday
    }

    public enum RecomendacaoTipo
    {
        [XafDisplayName("Recomendação de designação")]
        Designacao, 
        [XafDisplayName("Cancelamento")]
        Cancelamento,
        [XafDisplayName("Renúncia")]
        Renuncia
    }


    public enum EmailCommand
    {
        AssembleiaDesignacao,
        PreAssembleiaDesignacao,
        AssembleiaAviso,
        AssembleiaLembrete,
        VisitaRegular,
        PosVisita
    }

    public enum RecomendacaoPara
    {
        [XafDisplayName("Ancião")]
        Anciao,
        [XafDisplayName("Servo ministerial")]
        Servo
    }

    public enum LembreteIcone
    {
        [XafDisplayName("Hospedagem e alimentação")]
        Hospedagem,
        [XafDisplayName("Documento")]
        Documento,
        [XafDisplayName("Áudio e vídeo")]
        Video,
        [XafDisplayName("Aviso")]
        Aviso,
        [XafDisplayName("Pendência")]
        Pendencia
    }
}
