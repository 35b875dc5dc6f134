/*
 * Converts event programmes into meeting-timer files. Each builder takes an ordered list of
 * designations or congress programmes, turns styled or highlighted entries into MeetHeader
 * sections and plain entries into timed MeetItem entries, then serializes the resulting MeetRoot
 * to indented JSON and writes it as a .mttx file. The public ProgramaToMeet overloads drop hidden
 * entries, sort by start time and split the work per assembly session, shift or congress day. They
 * call a builder for each part and then open the output folder in Explorer. Timer lengths come
 * from the whole minutes between consecutive start times unless a positive Duracao is set. The
 * static gap field carries the unused time after one item into the Gap of the next item or header,
 * so items must be built one at a time in list order.
 */
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.MeetingTimer;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Unicode;


namespace CircuitManager.Helpers
{
    /// <summary>
    /// All members are static; the only state is gap, which each builder resets before it starts.
    /// </summary>
    public class MeetingTimerManager
    {
        /// <summary>
        /// Style identifiers compared with a programme's Estilo.Oid or written as a header's
        /// StyleId; Event styles the opening header of assembly and event files and is the fallback
        /// style for highlighted congress programmes.
        /// </summary>
        public static Guid Event = Guid.Parse("e9a2297a-1b6a-48db-862c-9f0576d0e191");
        /// <summary>
        /// A Music style makes the builder add a hidden header after the song's header, so the
        /// items that follow keep the style the section had before the song.
        /// </summary>
        public static Guid Music = Guid.Parse("e9a2297a-1b6a-48db-862c-9f0576d0e192");
        /// <summary>
        /// Parts is the style of the hidden headers that group plain congress programmes.
        /// </summary>
        public static Guid Parts = Guid.Parse("55fc0e2b-1899-4e46-9b78-9ebf7316e7f7");
        public static Guid DiscursoPublico = Guid.Parse("91a29dc2-d8e2-4d9e-bdf4-90d982f3d0e3");
        public static Guid WatchTower = Guid.Parse("1af56d18-601d-4cb9-8d12-e4cd4624b9c1");
        /// <summary>
        /// SerieDircursos styles the header that opens a congress talk series, meaning a programme
        /// with both Serie and Destacar set.
        /// </summary>
        public static Guid SerieDircursos = Guid.Parse("4e90cfb3-518a-4ad0-b9e8-02e4b96c8039");
        /// <summary>
        /// Entries whose style has this Oid are hidden: every ProgramaToMeet overload drops them
        /// before building, and ProgramaAssembleia filters them again in its loop.
        /// </summary>
        public static Guid Ocultar = new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e199");

        /// <summary>
        /// Leftover time between the end of the last built item and the next start. The item
        /// creators set it, the next item takes it as its Gap or the next header adds it to its
        /// own, and each builder resets it to zero first.
        /// </summary>
        static TimeSpan gap = TimeSpan.Zero;

        /// <summary>
        /// For an assembly part, builds the main programme file and, when RealizaPre is set, a
        /// second file for the pioneers' session from PreDesignacoes, both in the same folder, and
        /// then opens that folder.
        /// </summary>
        public static void ProgramaToMeet(IMeetingTimerParte parte)
        {
            // Keeps only designations with a programme and a style other than Ocultar; a null
            // style passes because Estilo?.Oid is then null. Sorting by Inicio matters because
            // each entry's duration is measured against its successor in this list.
            var programas = parte.Designacoes.Where(w => w.MeetingTimerPrograma != null && w.MeetingTimerPrograma.Estilo?.Oid != Ocultar).OrderBy(o => o.MeetingTimerPrograma?.Inicio).ToList<IMeetingTimerDesignacao>();
            var preDesignacoes = parte.PreDesignacoes.Where(w => w.MeetingTimerPrograma != null && w.MeetingTimerPrograma.Estilo?.Oid != Ocultar).OrderBy(o => o.MeetingTimerPrograma?.Inicio).ToList<IMeetingTimerDesignacao>();

            ProgramaAssembleia(parte.Assembleia.Descricao, parte.Assembleia.Tema, parte, programas);

            if (parte.RealizaPre)
            {
                ProgramaAssembleia($"Reunião Especial com os Pioneiros {parte.Assembleia.AnoInicial}-{parte.Assembleia.AnoFinal}", parte.Assembleia.TemaPreAssembleia, parte, preDesignacoes);
            }

            var diretorio = Util.DiretorioAssembleia(parte.Assembleia, parte.Parte.Descricao);

            // Explorer is opened only after both files have been written.
            System.Diagnostics.Process.Start("explorer.exe", diretorio);
        }

        /// <summary>
        /// Builds one MeetRoot from the ordered designations and writes it as the label plus .mttx
        /// in the assembly part's folder. Entries with a style become headers, and entries without
        /// one become timed items under the most recent header.
        /// </summary>
        public static void ProgramaAssembleia(string label, string tema, IMeetingTimerParte parte, IList<IMeetingTimerDesignacao> designacoes)
        {
            // Reset so that time left over from an earlier file does not leak into this file's
            // first Gap.
            gap = TimeSpan.Zero;

            // The start time comes from the earliest programme of the list passed in. With no
            // programme the start time is zero.
            var inicio = designacoes.Where(w => w.MeetingTimerPrograma != null).OrderBy(o => o.MeetingTimerPrograma.Inicio).FirstOrDefault()?.MeetingTimerPrograma.Inicio ?? TimeSpan.Zero;

            var root = new MeetRoot() { StartTimer = inicio, CurrentCultureName = "pt-BR" };
            root.Label = label;
            root.Show = true;

            root.Items = new ObservableCollection<IMeetItem>();

            // Every header is also stored here, keyed by its Oid. Plain items are parented to the
            // entry that LastOrDefault returns, so the dictionary's enumeration order decides
            // which header an item falls under.
            Dictionary<Guid, MeetHeader> headres = new Dictionary<Guid, MeetHeader>();

            // The opening header shows the theme with the Event style; items that come before any
            // styled entry are placed under it.
            var header = new MeetHeader();
            header.Oid = Guid.NewGuid();
            header.Label = tema;
            header.Show = true;
            header.ParentOid = root.Oid;
            header.StyleId = Event;

            IMeetItem lastMeetItem = header;

            headres[header.Oid] = header;

            root.Items.Add(header);

            bool isCantico = false;
            // styleId remembers the style of the header in effect when a song is met, for use by
            // the hidden header that follows the song.
            Guid styleId = header.StyleId;

            // Each designation here must have a non-null MeetingTimerPrograma, which the caller's
            // filter ensures; the Ocultar test repeats the caller's.
            foreach (var designacao in designacoes.Where(w => w.MeetingTimerPrograma.Estilo == null || w.MeetingTimerPrograma.Estilo.Oid != MeetingTimerManager.Ocultar))
            {
                // A style whose Oid is not Guid.Empty makes the entry a section header; a null or
                // empty style makes it a timed item.
                if (designacao.MeetingTimerPrograma.Estilo != null && designacao.MeetingTimerPrograma.Estilo.Oid != Guid.Empty)
                {
                    if (designacao.MeetingTimerPrograma.Estilo.Oid == Music)
                    {
                        isCantico = true;
                        // The style of the header before the song is kept, so that after the song
                        // the items resume that section's look.
                        styleId = header.StyleId;
                    }
                    else
                    {
                        isCantico = false;
                    }

                    // total is the whole minutes from this entry's start to the next one's. A
                    // header has no timer of its own, so this span goes into its Gap.
                    var total = CalcularTempo(designacao, designacoes);

                    header = new MeetHeader();
                    header.Oid = Guid.NewGuid();
                    header.Label = designacao.MeetingTimerPrograma.Tema;
                    header.Show = true;
                    header.ParentOid = root.Oid;
                    header.StyleId = designacao.MeetingTimerPrograma.Estilo.Oid;
                    header.Splitter = designacao.MeetingTimerPrograma.Destacar;
                    // Example: a leftover gap of 2 minutes and a song starting 10:00 with the next
                    // entry at 10:05 give a Gap of 7 minutes; gap is then cleared so it is not
                    // counted twice.
                    header.Gap = gap + total;
                    gap = TimeSpan.Zero;

                    root.Items.Add(header);
                    headres[header.Oid] = header;

                    // After a song, a hidden unlabelled header with the remembered style is added
                    // and becomes the parent of the following items. header is replaced, so a
                    // later song copies this same style.
                    if (isCantico)
                    {
                        var h = new MeetHeader();
                        h.Oid = Guid.NewGuid();
                        h.Label = "";
                        h.Show = false;
                        h.ParentOid = root.Oid;
                        h.StyleId = styleId;
                        h.Splitter = false;
                        h.Gap = TimeSpan.Zero;
                        header = h;
                        gap = TimeSpan.Zero;
                        root.Items.Add(header);
                        headres[header.Oid] = header;
                    }
                }
                else
                {
                    var lmi = lastMeetItem;

                    // CreateMeetItem reads gap as this item's Gap and then overwrites it with the
                    // leftover for the next entry, which is why items must be created in list
                    // order.
                    var meetItem = CreateMeetItem(lmi, headres.LastOrDefault().Value, designacao, designacoes);
                    root.Items.Add(meetItem);
                    lastMeetItem = meetItem;
                }
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(UnicodeRanges.All)
            };

            var jsonString = System.Text.Json.JsonSerializer.Serialize(root, options);

            // The file name is the root label followed by .mttx, joined to the folder with a
            // backslash; File.WriteAllText overwrites an existing file.
            File.WriteAllText(Util.DiretorioAssembleia(parte.Assembleia, parte.Parte.Descricao) + "\\" + root.Label + ".mttx", jsonString);
        }

        #region "Turmas/RAP E Reuniões"

        /// <summary>
        /// For a school class, writes one file per shift, morning and afternoon, into the school's
        /// folder with the school's description as the opening header, and then opens the folder.
        /// With no visible designations it returns before creating anything or opening Explorer.
        /// </summary>
        public static void ProgramaToMeet(EscolaMinisterioReinoTurma turma)
        {
            var todasDesignacoes = turma.Designacoes
                .Where(d => d.MeetingTimerPrograma != null &&
                           (d.MeetingTimerPrograma.Estilo == null || d.MeetingTimerPrograma.Estilo.Oid != Ocultar))
                .OrderBy(d => d.MeetingTimerPrograma.Inicio)
                .ToList();

            if (!todasDesignacoes.Any())
                return;

            var diretorioTurma = Util.DiretorioEscolaMinisterioReino(turma.Escola);
            string tituloBase = turma.Escola.Descricao;

            // Separar por turno
            var designacoesManha = todasDesignacoes
                .Where(d => d.Turno == EventoTurno.Manha)
                .ToList<IMeetingTimerDesignacao>();

            // Designations whose Turno is neither Manha nor Tarde fall into neither list and are
            // not written.
            var designacoesTarde = todasDesignacoes
                .Where(d => d.Turno == EventoTurno.Tarde)
                .ToList<IMeetingTimerDesignacao>();

            // Gerar arquivo da manhã se houver designações
            if (designacoesManha.Any())
            {
                // Example: class 3 in the morning gives "Turma 3 - Manhã", which ProgramaEvento
                // also passes through Util.NormalizeFilename to form the file name.
                string labelManha = $"Turma {turma.Numero} - Manhã";
                ProgramaEvento(labelManha, tituloBase, diretorioTurma, designacoesManha);
            }

            // Gerar arquivo da tarde se houver designações
            if (designacoesTarde.Any())
            {
                string labelTarde = $"Turma {turma.Numero} - Tarde";
                ProgramaEvento(labelTarde, tituloBase, diretorioTurma, designacoesTarde);
            }

            // Reached whenever at least one designation passed the filter, even if none had a
            // morning or afternoon shift.
            System.Diagnostics.Process.Start("explorer.exe", diretorioTurma);
        }

        /// <summary>
        /// For an annual meeting part, applies the same shift split as the class overload, writing
        /// into the event's folder with the event theme as the opening header.
        /// </summary>
        public static void ProgramaToMeet(ReuniaoAnualParte parte)
        {
            var todasDesignacoes = parte.Designacoes
                .Where(d => d.MeetingTimerPrograma != null &&
                           (d.MeetingTimerPrograma.Estilo == null || d.MeetingTimerPrograma.Estilo.Oid != Ocultar))
                .OrderBy(d => d.MeetingTimerPrograma.Inicio)
                .ToList();

            if (!todasDesignacoes.Any())
                return;

            var diretorioRAP = Util.DiretorioReuniaoAnual(parte.Evento);

            string tituloBase = parte.Evento.Tema;
            // Without a Parte the labels start with the theme alone; with theme X and part Y the
            // morning label is "X - Y - Manhã".
            string subTitulo = parte.Parte == null? $"{parte.Evento.Tema}": $"{parte.Evento.Tema} - {parte.Parte.Descricao}";

            // Separar por turno
            var designacoesManha = todasDesignacoes
                .Where(d => d.Turno == EventoTurno.Manha)
                .ToList<IMeetingTimerDesignacao>();

            var designacoesTarde = todasDesignacoes
                .Where(d => d.Turno == EventoTurno.Tarde)
                .ToList<IMeetingTimerDesignacao>();

            // Gerar arquivo da manhã se houver designações
            if (designacoesManha.Any())
            {
                ProgramaEvento($"{subTitulo} - Manhã", tituloBase, diretorioRAP, designacoesManha);
            }

            // Gerar arquivo da tarde se houver designações
            if (designacoesTarde.Any())
            {
                ProgramaEvento($"{subTitulo} - Tarde", tituloBase, diretorioRAP, designacoesTarde);
            }

            System.Diagnostics.Process.Start("explorer.exe", diretorioRAP);
        }

        /// <summary>
        /// Builds and writes one file like ProgramaAssembleia, but into the given folder with a
        /// normalized file name. The list must already be ordered by start time, because the root's
        /// start comes from its first element and each duration from the element's successor. Every
        /// element needs a non-null MeetingTimerPrograma, and no style filtering is done in the
        /// loop.
        /// </summary>
        public static void ProgramaEvento(string label, string tema, string diretorio, IList<IMeetingTimerDesignacao> designacoes)
        {
            // Empty input writes no file.
            if (!designacoes.Any())
                return;

            gap = TimeSpan.Zero;

            var root = new MeetRoot()
            {
                StartTimer = designacoes.First().MeetingTimerPrograma.Inicio,
                CurrentCultureName = "pt-BR"
            };

            root.Label = label;
            root.Show = true;
            root.Items = new ObservableCollection<IMeetItem>();

            Dictionary<Guid, MeetHeader> headres = new Dictionary<Guid, MeetHeader>();

            var header = new MeetHeader();
            header.Oid = Guid.NewGuid();
            header.Label = tema;    
            header.Show = true;
            header.ParentOid = root.Oid;
            header.StyleId = Event;

            IMeetItem lastMeetItem = header;

            headres[header.Oid] = header;
            root.Items.Add(header);

            bool isCantico = false;
            Guid styleId = header.StyleId;

            // Styled entries open headers, songs add a hidden follow-up header, and unstyled
            // entries become items, exactly as in ProgramaAssembleia.
            foreach (var designacao in designacoes)
            {
                if (designacao.MeetingTimerPrograma.Estilo != null && designacao.MeetingTimerPrograma.Estilo.Oid != Guid.Empty)
                {
                    if (designacao.MeetingTimerPrograma.Estilo.Oid == Music)
                    {
                        isCantico = true;
                        styleId = header.StyleId;
                    }
                    else
                    {
                        isCantico = false;
                    }

                    var total = CalcularTempo(designacao, designacoes);

                    header = new MeetHeader();
                    header.Oid = Guid.NewGuid();
                    header.Label = designacao.MeetingTimerPrograma.Tema;
                    header.Show = true;
                    header.ParentOid = root.Oid;
                    header.StyleId = designacao.MeetingTimerPrograma.Estilo.Oid;
                    header.Splitter = designacao.MeetingTimerPrograma.Destacar;
                    header.Gap = gap + total;
                    gap = TimeSpan.Zero;

                    root.Items.Add(header);
                    headres[header.Oid] = header;

                    if (isCantico)
                    {
                        var h = new MeetHeader();
                        h.Oid = Guid.NewGuid();
                        h.Label = "";
                        h.Show = false;
                        h.ParentOid = root.Oid;
                        h.StyleId = styleId;
                        h.Splitter = false;
                        h.Gap = TimeSpan.Zero;
                        header = h;
                        gap = TimeSpan.Zero;
                        root.Items.Add(header);
                        headres[header.Oid] = header;
                    }
                }
                else
                {
                    var lmi = lastMeetItem;
                    var meetItem = CreateMeetItem(lmi, headres.LastOrDefault().Value, designacao, designacoes);
                    root.Items.Add(meetItem);
                    lastMeetItem = meetItem;
                }
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(UnicodeRanges.All)
            };

            var jsonString = System.Text.Json.JsonSerializer.Serialize(root, options);

            // The label goes through Util.NormalizeFilename before .mttx is appended; an existing
            // file is overwritten.
            File.WriteAllText(Path.Combine(diretorio, Util.NormalizeFilename(label) + ".mttx"), jsonString);
        }

        #endregion

        /// <summary>
        /// Creates the timer for one unstyled designation and updates gap for whatever comes next.
        /// Its length is the whole minutes to the next designation's start, or the programme's
        /// Duracao when that is positive, and its Gap is the time the previous item left over.
        /// </summary>
        private static IMeetItem CreateMeetItem(IMeetItem lastMeetItem, MeetHeader newHeader, IMeetingTimerDesignacao designacao, IList<IMeetingTimerDesignacao> designacoes)
        {
            // Localiza o próximo programa na lista ORDENADA (designacoes)
            var currentIndex = designacoes.IndexOf(designacao);

            // Se é o último item, volta para o primeiro programa
            var nextIndex = currentIndex < designacoes.Count - 1 ? currentIndex + 1 : 0;
            // The next programme's start is used below to compute the gap; because of the wrap,
            // the last designation is measured against the first programme.
            var meetingTimerPrograma = designacoes[nextIndex].MeetingTimerPrograma;

            // CalcularTempo returns zero for the last designation, so only a positive Duracao
            // gives that item a length.
            var tempoCalculado = CalcularTempo(designacao, designacoes);

            // Usar duração constante se disponível, senão usar tempo calculado
            var duracaoFinal = designacao.MeetingTimerPrograma.Duracao > 0 ? designacao.MeetingTimerPrograma.Duracao : (int)tempoCalculado.TotalMinutes;

            // Example: starts of 09:10 and 09:30 give 20 minutes, and a Duracao of 15 replaces
            // this with 15. With Duracao 0 and a calculated 0, the timer stays at zero.
            if (duracaoFinal > 0 && tempoCalculado.TotalMinutes != duracaoFinal)
            {
                tempoCalculado = TimeSpan.FromMinutes(duracaoFinal);
            }

            // The speaker is the linked Designado's name when there is one, otherwise the
            // free-text DesignadoNome; the part number is shown only when Numero is above zero.
            var meetItem = new MeetItem
            {
                ParentOid = newHeader.Oid,
                Label = designacao.MeetingTimerPrograma.Tema,
                Show = true,
                StopWatchUpdate = TimeSpan.Zero,
                StopWatchStart = TimeSpan.Zero,
                Status = WatchStatus.Normal,
                PartTimer = tempoCalculado,
                Gap = gap,
                ShowPartNumber = designacao.MeetingTimerPrograma.Numero > 0,
                Speacker = designacao.Designado == null ? designacao.DesignadoNome : designacao.Designado.Nome
            };

            // Both starts are cut to whole minutes before subtracting, so seconds do not affect
            // the gap.
            var t = meetingTimerPrograma.Inicio;
            t = TimeSpan.FromMinutes((int)t.TotalMinutes);
            t = t.Subtract(TimeSpan.FromMinutes((int)designacao.MeetingTimerPrograma.Inicio.TotalMinutes));

            // Continuing the example, 20 minutes between the starts minus the 15-minute timer
            // leaves a gap of 5, which the next item takes as its Gap or the next header adds to
            // its own.
            gap = t.Subtract(tempoCalculado);

            return meetItem;
        }

        /// <summary>
        /// Returns the whole hours and minutes from this designation's start to the next one's, or
        /// zero for the last. The position comes from IndexOf, so the designation must be in the
        /// list, and the first matching position is used.
        /// </summary>
        static TimeSpan CalcularTempo(IMeetingTimerDesignacao parte, IList<IMeetingTimerDesignacao> designacoes)
        {
            var index = designacoes.IndexOf(parte);

            if (index == designacoes.Count - 1)
            {
                return TimeSpan.Zero;
            }

            var p1 = designacoes[index];
            var p2 = designacoes[index + 1];
            // The current start is cut to hours and minutes, and the result keeps only its hours
            // and minutes: 09:10:30 to 09:30:45 gives 00:20:45, returned as 20 minutes.
            var t1 = new TimeSpan(p1.MeetingTimerPrograma.Inicio.Hours, p1.MeetingTimerPrograma.Inicio.Minutes, 0);
            var t3 = p2.MeetingTimerPrograma.Inicio.Subtract(t1);
            return new TimeSpan(t3.Hours, t3.Minutes, 0);
        }

        /// <summary>
        /// For a congress, writes one file per day and shift into the congress folder, titled with
        /// the theme, weekday and shift, and then opens the folder. Programmes are sorted by date
        /// and start, and GroupBy keeps that order inside each group, so each list passed on is
        /// ordered by start time.
        /// </summary>
        public static void ProgramaToMeet(Congresso congresso)
        {
            var programas = congresso.Programas
                .Where(w => w.Estilo == null || w.Estilo.Oid != Ocultar)
                .OrderBy(o => o.Data)
                .ThenBy(o => o.Inicio)
                .ToList();

            // Nothing is written and Explorer is not opened when there are no programmes or all of
            // them are hidden.
            if (!programas.Any())
                return;

            // Agrupar por Data + Turno (Manhã/Tarde)
            var programasAgrupados = programas
                .GroupBy(p => new { p.Data, p.Turno })
                .OrderBy(g => g.Key.Data)
                .ThenBy(g => g.Key.Turno)
                .ToList();

            var diretorioCongresso = Util.DiretorioCongresso(congresso);

            foreach (var grupo in programasAgrupados)
            {
                // Any shift other than Manha is labelled Tarde.
                var turnoTexto = grupo.Key.Turno == EventoTurno.Manha ? "Manhã" : "Tarde";
                var diaSemana = ObterNomeDiaSemana(grupo.Key.Data);
                // Example: theme T on a Friday morning gives "T - Sexta - Manhã".
                string titulo = $"{congresso.Tema} - {diaSemana} - {turnoTexto}";

                ProgramaCongresso(congresso.Tema, titulo, diretorioCongresso, grupo.ToList());
            }

            System.Diagnostics.Process.Start("explorer.exe", diretorioCongresso);
        }

        /// <summary>
        /// Maps the weekday to a short Portuguese name. The default only applies to values outside
        /// the seven named days and then uses the current culture's full day name.
        /// </summary>
        private static string ObterNomeDiaSemana(DateTime data)
        {
            switch (data.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return "Domingo";
                case DayOfWeek.Monday:
                    return "Segunda";
                case DayOfWeek.Tuesday:
                    return "Terça";
                case DayOfWeek.Wednesday:
                    return "Quarta";
                case DayOfWeek.Thursday:
                    return "Quinta";
                case DayOfWeek.Friday:
                    return "Sexta";
                case DayOfWeek.Saturday:
                    return "Sábado";
                default:
                    return data.ToString("dddd");
            }
        }

        /// <summary>
        /// Builds one congress file from a date-and-shift group ordered by start. A highlighted
        /// programme opens a visible header, and a highlighted series programme opens a series
        /// header that the following series talks fall under. Plain programmes become items under
        /// the current header, but only when Exibir is set.
        /// </summary>
        private static void ProgramaCongresso(String tema, string label, string diretorio, List<CongressoPrograma> programas)
        {
            if (!programas.Any())
                return;

            // Every header uses the first programme's Oid as its ParentOid, not the root's Oid as
            // in the other builders.
            var inicio = programas.FirstOrDefault().Oid;

            gap = TimeSpan.Zero;

            var root = new MeetRoot() { StartTimer = programas.First().Inicio, CurrentCultureName = "pt-BR" };
            root.Label = label;
            root.Show = true;

            root.Items = new ObservableCollection<IMeetItem>();

            // A hidden Parts header is the parent for programmes that come before the first
            // highlighted one.
            var header = new MeetHeader();
            header.Oid = Guid.NewGuid();
            header.Label = "";
            header.Show = false;
            header.ParentOid = inicio;
            header.StyleId = Parts;
            header.Splitter = false;
            header.Gap = TimeSpan.Zero;

            root.Items.Add(header);

            // Set while a series header is open; the first plain programme without Serie closes
            // the series with a new hidden header.
            bool temSerieDiscursos = false;

            for (int i = 0; i < programas.Count; i++)
            {
                var programa = programas[i];

                // The series programme itself gets no timer; its header's Gap is the pending gap
                // plus the time until the next programme.
                if (programa.Serie && programa.Destacar)
                {
                    // With TemaDestaque A and Tema B the label is "A B"; with no TemaDestaque it
                    // is just "B".
                    var titulo = string.IsNullOrEmpty(programa.TemaDestaque) ? programa.Tema : programa.TemaDestaque + " " + programa.Tema;

                    var total = CalcularTempoCongresso(programa, programas, i);

                    header = new MeetHeader();
                    header.Oid = Guid.NewGuid();
                    header.Label = titulo;
                    header.Show = true;
                    header.ParentOid = inicio;
                    header.StyleId = SerieDircursos;
                    header.Splitter = true;
                    header.Gap = gap + total;
                    gap = TimeSpan.Zero;
                    root.Items.Add(header);
                    temSerieDiscursos = true;
                }
                else if (programa.Destacar && !programa.Serie)
                {
                    // Here a TemaDestaque, when set, replaces Tema entirely.
                    var titulo = string.IsNullOrEmpty(programa.TemaDestaque) ? programa.Tema : programa.TemaDestaque;

                    header = new MeetHeader();
                    header.Oid = Guid.NewGuid();
                    header.Label = titulo;
                    header.Show = true;
                    header.ParentOid = inicio;
                    header.StyleId = programa.Estilo?.Oid ?? Event;
                    header.Splitter = true;
                    // Only the pending gap is added, unlike the series header, because this
                    // programme's own time is carried by its item when Exibir is set.
                    header.Gap = gap;
                    gap = TimeSpan.Zero;
                    root.Items.Add(header);
                    temSerieDiscursos = false;

                    if (programa.Exibir)
                    {
                        var meetItem = CreateCongressoMeetItem(header, programa, programas, i);
                        root.Items.Add(meetItem);
                    }

                    // After the highlighted programme a hidden Parts header is added, so the
                    // programmes that follow are not grouped under the highlight.
                    header = new MeetHeader();
                    header.Oid = Guid.NewGuid();
                    header.Label = "";
                    header.Show = false;
                    header.ParentOid = inicio;
                    header.StyleId = Parts;
                    header.Splitter = false;
                    header.Gap = TimeSpan.Zero;

                    root.Items.Add(header);
                }
                else
                {
                    // A series ends at the first programme without Serie; later Serie programmes
                    // without Destacar keep falling under the series header.
                    if (temSerieDiscursos && !programa.Serie)
                    {
                        header = new MeetHeader();
                        header.Oid = Guid.NewGuid();
                        header.Label = "";
                        header.Show = false;
                        header.ParentOid = inicio;
                        header.StyleId = Parts;
                        header.Splitter = false;
                        header.Gap = TimeSpan.Zero;

                        root.Items.Add(header);

                        temSerieDiscursos = false;
                    }

                    // With Exibir false no item is built, and gap keeps the value the previous
                    // item left.
                    if (programa.Exibir)
                    {
                        var meetItem = CreateCongressoMeetItem(header, programa, programas, i);
                        root.Items.Add(meetItem);
                    }
                }
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
            };

            var jsonString = JsonSerializer.Serialize(root, options);

            // The file name is the normalized label plus .mttx in the congress folder; an existing
            // file is overwritten.
            File.WriteAllText(Path.Combine(diretorio, Util.NormalizeFilename(label) + ".mttx"), jsonString);
        }

        /// <summary>
        /// Creates the timer for the programme at indexAtual, using the index rather than a search.
        /// It sets gap for the next programme, or clears it after the last one so nothing carries
        /// past the end of the group.
        /// </summary>
        private static IMeetItem CreateCongressoMeetItem(MeetHeader header, CongressoPrograma programa, List<CongressoPrograma> programas, int indexAtual)
        {
            // Calcular duração baseado nos horários (próximo - atual)
            var tempoCalculado = CalcularTempoCongresso(programa, programas, indexAtual);

            // Usar duração constante se disponível, senão usar tempo calculado
            var duracaoFinal = programa.Duracao > 0 ? programa.Duracao : (int)tempoCalculado.TotalMinutes;

            // Example: starts of 14:00 and 14:35 give 35 minutes, and a Duracao of 30 makes the
            // timer 30 minutes.
            if (duracaoFinal > 0 && tempoCalculado.TotalMinutes != duracaoFinal)
            {
                tempoCalculado = TimeSpan.FromMinutes(duracaoFinal);
            }

            var meetItem = new MeetItem
            {
                ParentOid = header.Oid,
                Label = programa.Tema,
                Show = true,
                StopWatchUpdate = TimeSpan.Zero,
                StopWatchStart = TimeSpan.Zero,
                Status = WatchStatus.Normal,
                PartTimer = tempoCalculado,
                Gap = gap,
                ShowPartNumber = false,
                Speacker = programa.Designado?.Nome ?? ""
            };

            // Calcular gap para próximo programa
            if (indexAtual < programas.Count - 1)
            {
                // Continuing the example, 35 minutes between the whole-minute starts minus 30
                // gives a gap of 5 for the next item or header.
                var proximoInicio = programas[indexAtual + 1].Inicio;
                var t = proximoInicio;
                t = TimeSpan.FromMinutes((int)t.TotalMinutes);
                t = t.Subtract(TimeSpan.FromMinutes((int)programa.Inicio.TotalMinutes));
                gap = t.Subtract(tempoCalculado);
            }
            else
            {
                gap = TimeSpan.Zero;
            }

            return meetItem;
        }

        /// <summary>
        /// Works like CalcularTempo but by index, and the last programme of a group uses its
        /// Duracao, or zero when that is unset, because it has no successor to measure against.
        /// </summary>
        private static TimeSpan CalcularTempoCongresso(CongressoPrograma programa, List<CongressoPrograma> programas, int indexAtual)
        {
            // Último programa usa duração constante, senão calcula baseado nos horários
            if (indexAtual == programas.Count - 1)
            {
                // Último programa: usar duração constante se disponível
                return programa.Duracao > 0 ? TimeSpan.FromMinutes(programa.Duracao) : TimeSpan.Zero;
            }

            // Para os demais, calcular baseado na diferença entre horários (próximo - atual)
            var atual = programas[indexAtual];
            var proximo = programas[indexAtual + 1];

            // The seconds of the current start are dropped, and the difference keeps only its
            // hours and minutes, as in CalcularTempo.
            var t1 = new TimeSpan(atual.Inicio.Hours, atual.Inicio.Minutes, 0);
            var t3 = proximo.Inicio.Subtract(t1);
            return new TimeSpan(t3.Hours, t3.Minutes, 0);
        }
    }
}
