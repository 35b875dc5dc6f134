/*
 * Builds lists of EmailDraft objects, one per designated person, for several kinds of event
 * programme assignments. Subject and HTML body come from a ModeloEmail template through
 * DocumentHelper.MailMergeToHtml, and attachments are PDFs rendered by ReportHelper.CreateFile
 * plus supporting files found on disk. The public CreateEmails overloads pick a report, template
 * and output folder from Configuracao, and most delegate the per-person header fields to the
 * private CreateDraft overloads, which set Name, Subject, Body and a single destination address.
 * ObterPeriodos and GetFilesByYearAndNumber turn a programme's day, time, year and number into the
 * markers and search patterns used to find extra attachments. Missing configuration is reported
 * either by throwing or by showing a warning and returning null, so callers must handle both
 * outcomes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CircuitManager.Controllers.Email;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.BaseImpl;

namespace CircuitManager.Helpers {
    static class EmailEventoHelper {
        /// <summary>
        /// Plain drafts with no attachments: one per item, merged against the item itself and
        /// addressed to its Designado's Nome and contact email, so each item needs a Designado with
        /// a Contato. Empty input returns an empty list, not null. The next three overloads do the
        /// same for their own item types.
        /// </summary>
        public static List<EmailDraft> CreateEmails(List<CongressoPrograma> dataObjects, ModeloEmail modeloEmail, XafApplication application) {
            var r = new List<EmailDraft>();
            if (dataObjects.Count() == 0)
                return r;
            foreach (var dataObject in dataObjects) {
                var draft = CreateDraft(modeloEmail, dataObject, dataObject.Designado.Nome, dataObject.Designado.Contato.Email);
                r.Add(draft);
            }
            return r;
        }

        public static List<EmailDraft> CreateEmails(List<ParteProgramaDesignacao> dataObjects, ModeloEmail modeloEmail, XafApplication application) {
            var r = new List<EmailDraft>();
            if (dataObjects.Count() == 0)
                return r;
            foreach (var dataObject in dataObjects) {
                var draft = CreateDraft(modeloEmail, dataObject, dataObject.Designado.Nome, dataObject.Designado.Contato.Email);
                r.Add(draft);
            }
            return r;
        }

        public static List<EmailDraft> CreateEmails(List<EscolaMinisterioReinoProgramaDesignacao> dataObjects, ModeloEmail modeloEmail, XafApplication application) {
            var r = new List<EmailDraft>();
            if (dataObjects.Count() == 0)
                return r;
            foreach (var dataObject in dataObjects) {
                var draft = CreateDraft(modeloEmail, dataObject, dataObject.Designado.Nome, dataObject.Designado.Contato.Email);
                r.Add(draft);
            }
            return r;
        }

        public static List<EmailDraft> CreateEmails(List<ReuniaoAnualParteProgramaDesignacao> dataObjects, ModeloEmail modeloEmail, XafApplication application) {
            var r = new List<EmailDraft>();
            if (dataObjects.Count() == 0)
                return r;
            foreach (var dataObject in dataObjects) {
                var draft = CreateDraft(modeloEmail, dataObject, dataObject.Designado.Nome, dataObject.Designado.Contato.Email);
                r.Add(draft);
            }
            return r;
        }

        /// <summary>
        /// Per-person drafts for congress people, each with its own rendered PDF followed by the
        /// shared attachment files. Every attachment path is checked before any report is
        /// generated, so a missing file throws before the loop renders anything.
        /// </summary>
        public static List<EmailDraft> CreateEmails<T>(IReportStorage reportStorage, IEnumerable<T> dataObjects,
            ReportDataV2 reportData, string[] attachments, ModeloEmail modeloEmail, string path, XafApplication application) where T : CongressoPessoa {
            var r = new List<EmailDraft>();
            if (dataObjects.Count() == 0)
                return r;
            // reportData is only validated after the empty check, so an empty sequence returns an
            // empty list even with a null report.
            if (reportData == null)
                throw new Exception("O relatório não pode ser nulo!");
            foreach (var attachment in attachments) {
                if (!File.Exists(attachment))
                    throw new Exception($"O arquivo {Path.GetFileName(attachment)} não foi encontrado na pasta {Path.GetDirectoryName(attachment)}!");
            }
            foreach (var data in dataObjects) {
                var draft = CreateDraft(modeloEmail, data, data.Nome, data.Contato.Email);
                // Despite its name, directory holds the full PDF file path, built from the
                // congress ServiceYear and the person's Nome inside the given path.
                var directory = Path.Combine(path, $"Designação de Assistente da Presidência do Congresso {data.Congresso.ServiceYear} - {data.Nome}.pdf");
                // Renders the report with this single person as its only data, so each PDF carries
                // one person's details.
                ReportHelper.CreateFile(reportStorage, reportData, directory, [data], application);
                draft.Files.Add(new(directory));
                foreach (var attachment in attachments) {
                    draft.Files.Add(new(attachment));
                }
                r.Add(draft);
            }
            return r;
        }

        /// <summary>
        /// Builds one draft per person in the grouping, using config.EmailSubstituicao as the
        /// template. Attachment order in each draft is the substitute report covering all of the
        /// person's programmes, then Tabela da presidência.pdf when present, then the files
        /// collected in orderedFiles. Required files in config.PastaCongresso are located and
        /// validated once before the loop; a missing one throws after the folder is passed to
        /// UtilWin.ProcessPathStart.
        /// </summary>
        public static List<EmailDraft> CreateEmails(IReportStorage reportStorage, Congresso congresso, IEnumerable<IGrouping<CongressoPessoa, CongressoPrograma>> partes, Configuracao config, XafApplication application) {
            var r = new List<EmailDraft>();
            if (partes.Count() == 0)
                return r;

            var directory = Util.DiretorioCongresso(congresso);
            var tkBase = "CO-tk";
            // Two-digit year suffix: ServiceYear 2025 gives 25 and 2005 gives 5, which D2 formats
            // as "05", so tkName becomes "CO-tk25" or "CO-tk05".
            var tkYear = congresso.ServiceYear % 100;
            var tkName = tkBase + tkYear.ToString("D2");
            var diretorioTextos = Path.Combine(config.PastaCongresso, tkName);
            // Each lookup takes the first match from the directory listing, or null when none
            // matches. Directory.GetFiles returns full paths, so the Contains tests also see
            // folder names. The zip match ignores case on the name fragment and extension, while
            // the CO-10 and CO-90 matches are case-sensitive on the name.
            var fileZip = Directory.GetFiles(config.PastaCongresso).FirstOrDefault(f => f.ToLower().Contains(tkName.ToLower()) && Path.GetExtension(f).ToLower() == ".zip");
            var fileExposicao = Directory.GetFiles(config.PastaCongresso).FirstOrDefault(f => Path.GetFileName(f) == "Tabela da presidência.pdf");
            var fileIntroducao = Directory.GetFiles(config.PastaCongresso).FirstOrDefault(f => f.Contains("CO-10") && Path.GetExtension(f).ToLower() == ".docx");
            var fileAnuncio = Directory.GetFiles(config.PastaCongresso).FirstOrDefault(f => f.Contains("CO-90"));

            // File.Exists returns false for a null path, so a lookup that found nothing lands in
            // this throw.
            if (!File.Exists(fileZip)) {
                UtilWin.ProcessPathStart(config.PastaCongresso, "");
                throw new Exception($"O arquivo {tkName}.zip com os esboços não foi encontrado na pasta do congresso!");
            }
            // The zip is extracted only when the target folder does not exist yet; an existing
            // folder is reused as is, so a replaced zip has no effect until that folder is
            // removed.
            if (!Directory.Exists(diretorioTextos)) {
                ZipFile.ExtractToDirectory(fileZip, diretorioTextos);
            }
            if (!File.Exists(fileIntroducao)) {
                UtilWin.ProcessPathStart(config.PastaCongresso, "");
                throw new Exception("O arquivo CO-10.docx com as intruduções não foi encontrado na pasta do congresso!");
            }
            if (!File.Exists(fileAnuncio)) {
                UtilWin.ProcessPathStart(config.PastaCongresso, "");
                throw new Exception("O arquivo CO-90.pdf não foi encontrado na pasta do congresso!");
            }

            foreach (var parte in partes) {
                var draft = CreateDraft(config.EmailSubstituicao, parte);
                var orderedFiles = new List<EmailAttachment>();
                // The CO-90 file is added once per person, first in orderedFiles, whenever any of
                // that person's programmes has a positive Numero.
                if (parte.Any(a => a.Numero > 0))
                    orderedFiles.Add(new(fileAnuncio));
                foreach (var programa in parte) {
                    if (programa.Participacao != null) {
                        // Programmes with participation "O" or "P" get a rendered assignment PDF
                        // named after the weekday and theme instead of the numbered files; "P"
                        // also gets the pages extracted from the CO-10 document for its period.
                        if (programa.Participacao.Abreviatura == "O" || programa.Participacao.Abreviatura == "P") {
                            var designacao = Path.Combine(directory, Util.NormalizeFilename($"{CultureInfo.CurrentCulture.TextInfo.ToTitleCase(programa.Data.ToString("dddd"))} - {programa.Tema}.pdf"));
                            // The report comes from the Participacoes entry with the same
                            // abbreviation; no matching entry and an entry without
                            // DesignacaoCongresso both yield null.
                            var jwReport = config.Participacoes.FirstOrDefault(w => w.Participacao?.Abreviatura == programa.Participacao.Abreviatura)?.DesignacaoCongresso;
                            if (jwReport == null) {
                                application.ShowViewStrategy.ShowMessage("O relatório de Designações do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                                // Returns null after a ten-second warning, dropping every draft
                                // already built in this call, so callers must check for null as
                                // well as catch exceptions.
                                return null;
                            }
                            ReportHelper.CreateFile(reportStorage, jwReport, designacao, [programa], application);
                            orderedFiles.Add(new(designacao));
                            if (programa.Participacao.Abreviatura == "P") {
                                // ObterPeriodos returns (null, null) for days other than Friday,
                                // Saturday and Sunday, and then no introduction pages are
                                // attached.
                                var periodos = ObterPeriodos(programa.Data, programa.Inicio);
                                if (periodos.Item1 != null) {
                                    var introducao = DocxPartExtractor.ExportPartPages(
                                        fileIntroducao, periodos.Item1, periodos.Item2);
                                    // ExportPartPages can return null, in which case nothing is
                                    // attached for this programme.
                                    if (introducao != null)
                                        orderedFiles.Add(new(introducao));
                                }
                            }
                            // Skips the numbered-file lookup below, so an "O" or "P" programme
                            // never also attaches files matched by its Numero.
                            continue;
                        }
                    }
                    // Remaining programmes with a positive Numero attach every file from the
                    // extracted folder that matches the year and number pattern; Numero 0 adds
                    // nothing.
                    if (programa.Numero > 0) {
                        var designados = GetFilesByYearAndNumber(diretorioTextos, congresso.ServiceYear, programa.Numero);
                        foreach (var designado in designados) {
                            orderedFiles.Add(new EmailAttachment(designado));
                        }
                    }
                }

                // A missing substitute report throws, whereas a missing congress report above
                // returns null.
                var replaceReport = config.RelatorioSubstituicao;
                if (replaceReport == null)
                    throw new Exception("O relatório de Designações do Substituto não foi configurado! Abra a tela de configurações e informe o relatório!");
                var path = Path.Combine(directory, Util.NormalizeFilename($"{parte.Key.Nome} - Substituto.pdf"));
                // The substitute report is rendered with all of this person's programmes in the
                // group as its data.
                ReportHelper.CreateFile(reportStorage, replaceReport, path, [.. parte], application);
                draft.Files.Add(new(path));
                // Added only when the file was found; its absence is not an error.
                if (File.Exists(fileExposicao))
                    draft.Files.Add(new(fileExposicao));
                draft.Files.AddRange(orderedFiles);
                r.Add(draft);
            }

            return r;
        }

        /// <summary>
        /// Example: year 2024 and number 7 give the pattern "CO-tk24_*_007.*", matching any
        /// extension. Only the top level of the folder is searched, full paths are returned, and no
        /// match gives an empty array. Numbers above 999 simply print with more digits.
        /// </summary>
        public static string[] GetFilesByYearAndNumber(string directory, int year, int number) {
            var shortYear = (year % 100).ToString("D2");
            var formattedNumber = number.ToString("D3");

            var searchPattern = $"CO-tk{shortYear}_*_{formattedNumber}.*";

            return Directory.GetFiles(directory, searchPattern);
        }

        /// <summary>
        /// Maps a day and start time to one of six period labels and the label after it, with times
        /// before 12:00 counting as morning. Example: Saturday with time 14:30 has TotalHours 14.5,
        /// so indice is 3 and the result is ("SÁBADO À TARDE", "DOMINGO DE MANHÃ").
        /// </summary>
        public static (string periodo1, string periodo2) ObterPeriodos(DateTime dataHora, TimeSpan time) {
            var periodos = new List<string> {
                "SEXTA-FEIRA DE MANHÃ",
                "SEXTA À TARDE",
                "SÁBADO DE MANHÃ",
                "SÁBADO À TARDE",
                "DOMINGO DE MANHÃ",
                "DOMINGO À TARDE"
            };

            int indice = -1;
            switch (dataHora.DayOfWeek) {
                case DayOfWeek.Friday:
                    indice = time.TotalHours < 12 ? 0 : 1;
                    break;
                case DayOfWeek.Saturday:
                    indice = time.TotalHours < 12 ? 2 : 3;
                    break;
                case DayOfWeek.Sunday:
                    indice = time.TotalHours < 12 ? 4 : 5;
                    break;
                default:
                    return (null, null);
            }

            string periodoEncontrado = periodos[indice];
            // Sunday afternoon is the last entry, so its following period is null; comparing by
            // label works because the six labels are all different.
            string proximoPeriodo = periodoEncontrado == periodos.Last() ? null : periodos[indice + 1];
            return (periodoEncontrado, proximoPeriodo);
        }

        /// <summary>
        /// Uses the same 12-hour morning/afternoon split as ObterPeriodos but builds one label from
        /// a weekday prefix; any day other than Friday, Saturday or Sunday gives null.
        /// </summary>
        public static string ObterPeriodoEspecial(DateTime dataHora, TimeSpan time) {
            switch (dataHora.DayOfWeek) {
                case DayOfWeek.Friday:
                return $"SEXTA-FEIRA DE {(time.TotalHours < 12 ? "MANHÃ" : "À TARDE")}";
                case DayOfWeek.Saturday:
                    return $"SÁBADO DE {(time.TotalHours < 12 ? "MANHÃ" : "À TARDE")}";
                case DayOfWeek.Sunday:
                    return $"DOMINGO DE {(time.TotalHours < 12 ? "MANHÃ" : "À TARDE")}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Assembly assignments: one draft per part, with a rendered report and, for participation
        /// "P", pages extracted from the S-344 document in config.PastaDiscursos. A missing report
        /// configuration or S-344 file throws.
        /// </summary>
        public static List<EmailDraft> CreateEmails(IReportStorage reportStorage, IEnumerable<ParteProgramaDesignacao> partes, Configuracao config, XafApplication application) {
            var r = new List<EmailDraft>();
            if (partes.Count() == 0)
                return r;

            // The output folder is derived from the first part's Assembleia and used for every
            // part in the sequence.
            var dir = Util.DiretorioAssembleia(partes.FirstOrDefault().Parte.Assembleia, "Cartas de Designação da Assembleia");

            foreach (var parte in partes) {
                // The cast selects the CreateDraft overload taking IMeetingTimerDesignacao, which
                // may also attach numbered files from config.PastaDiscursos.
                var draft = CreateDraft(config.EmailDesignacao, config.PastaDiscursos, (IMeetingTimerDesignacao)parte);
                // Report choice: the Designacao of the Participacoes entry matched by Oid, falling
                // back to config.DesignacaoAssembleia when the programme has no participation, no
                // entry matches, or the matched entry's Designacao is null.
                var programa = parte.Programa.Participacao == null ? null : config.Participacoes.Where(w => w.Participacao?.Oid == parte.Programa.Participacao.Oid).FirstOrDefault();
                var report = programa == null ? config.DesignacaoAssembleia : programa.Designacao;
                report ??= config.DesignacaoAssembleia;
                if (report == null)
                    throw new Exception("O relatório de Designações da Assembleia não foi configurado! Abra a tela de configurações e informe o relatório!");
                // File name: Numero 0 gives "Tema.pdf" and Numero 12 gives "12 - Tema.pdf", both
                // passed through Util.NormalizeFilename.
                string path = parte.Programa.Numero == 0 ? Path.Combine(dir, Util.NormalizeFilename(parte.Programa.Tema + ".pdf")) : Path.Combine(dir, Util.NormalizeFilename($"{parte.Programa.Numero} - {parte.Programa.Tema}.pdf"));
                ReportHelper.CreateFile(reportStorage, report, path, [parte], application);
                draft.Files.Add(new(path));

                if (parte.Programa?.Participacao?.Abreviatura == "P") {
                    string docxFile = Directory.GetFiles(config.PastaDiscursos).Where(f =>
                        f.Contains("S-344") &&
                        Path.GetExtension(f).ToLower() == ".docx").FirstOrDefault();

                    if (!File.Exists(docxFile)) {
                        throw new Exception("O arquivo S-344 com as intruduções não foi encontrado na pasta da assembleia!");
                    }
                    // Morning parts pass ("MANHÃ", "TARDE") to ExportPartPages; any other Turno
                    // passes ("TARDE", null).
                    var start = parte.Turno == EventoTurno.Manha ? "MANHÃ" : "TARDE";
                    var end = parte.Turno ==
                        EventoTurno.Manha ? "TARDE" : null;
                    var tgw = DocxPartExtractor.ExportPartPages(docxFile, start, end);
                    if (tgw != null)
                        draft.Files.Add(new(tgw));
                }

                r.Add(draft);
            }

            return r;
        }

        /// <summary>
        /// Congress programme assignments: one draft per programme whose participation is "O" or
        /// "P", each with its rendered report and, for "P", the CO-10 pages for its period; every
        /// other programme is skipped without a draft.
        /// </summary>
        public static List<EmailDraft> CreateEmails(IReportStorage reportStorage, IEnumerable<CongressoPrograma> partes, Configuracao config, XafApplication application) {
            var r = new List<EmailDraft>();

            var primeiro = partes.FirstOrDefault();
            // directory is null only for empty input, which returns before the loop could use it.
            var directory = primeiro == null ? null : Util.DiretorioCongresso(primeiro.Congresso);

            // The CO-10 lookup runs before the empty check, so a missing file throws even when
            // there are no programmes.
            var fileIntroducao = Directory.GetFiles(config.PastaCongresso).FirstOrDefault(f => f.Contains("CO-10") && Path.GetExtension(f).ToLower() == ".docx");
            if (!File.Exists(fileIntroducao)) {
                UtilWin.ProcessPathStart(config.PastaCongresso, "");
                throw new Exception("O arquivo CO-10.docx com as intruduções não foi encontrado na pasta do congresso!");
            }

            if (partes.Count() == 0)
                return r;
            foreach (var parte in partes) {
                if (parte.Participacao != null) {
                    if (parte.Participacao.Abreviatura == "O" || parte.Participacao.Abreviatura == "P") {
                    var designacao = Path.Combine(directory, Util.NormalizeFilename($"{CultureInfo.CurrentCulture.TextInfo.ToTitleCase(parte.Data.ToString("dddd"))} - {parte.Tema}.pdf"));
                    var jwReport = config.Participacoes.FirstOrDefault(w => w.Participacao?.Abreviatura == parte.Participacao.Abreviatura)?.DesignacaoCongresso;
                    if (jwReport == null) {
                        application.ShowViewStrategy.ShowMessage("O relatório de Designações do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                        return null;
                    }
                    ReportHelper.CreateFile(reportStorage, jwReport, designacao, [parte], application);
                    // The email template is checked only after this programme's report has been
                    // rendered.
                    var draft = config.EmailCongressoDesignacao;
                    if (draft == null) {
                        application.ShowViewStrategy.ShowMessage("O modelo de email para as designações do programa do congresso não foi configurado! Abra a tela de configurações e informe o modelo de email!", InformationType.Warning, 10000, InformationPosition.Top);
                        return null;
                    }
                    // This CreateDraft overload addresses the draft to parte.Designado, so each
                    // processed programme needs one with a Contato.
                    var emailDraft = CreateDraft(draft, parte, config);
                    emailDraft.Files.Add(new(designacao));
                        if (parte.Participacao.Abreviatura == "P") {
                            var periodos = ObterPeriodos(parte.Data, parte.Inicio);
                            if (periodos.Item1 != null) {
                                var path = DocxPartExtractor.ExportPartPages(
                                    fileIntroducao, periodos.Item1, periodos.Item2);
                                if (path != null)
                                    emailDraft.Files.Add(new(path));
                            }
                        }
                    r.Add(emailDraft);
                }
            }
            }

            return r;
        }

        /// <summary>
        /// Drafts for school assignments are built inline rather than through CreateDraft. Template
        /// and report are both checked before the loop, so a missing one returns null before any
        /// report is rendered.
        /// </summary>
        internal static List<EmailDraft> CreateEmails(IReportStorage reportStorage, IEnumerable<EscolaMinisterioReinoProgramaDesignacao> partes, Configuracao config, XafApplication application) {
            var r = new List<EmailDraft>();

            if (partes.Count() == 0)
                return r;

            var draft = config.EmailEscolaMinisterioReino;
            if (draft == null) {
                application.ShowViewStrategy.ShowMessage("O modelo de email das designações da Escola do Ministério do Reino não foi configurado! Abra a tela de configurações e informe o modelo de email!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            var report = config.DesignacaoEscolaMinisterioReino;
            if (report == null) {
                application.ShowViewStrategy.ShowMessage("O relatório de Designações da Escola do Ministério do Reino não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            foreach (var item in partes) {
                // Items without a Designado produce no draft; the rest also need a Turma and a
                // Programa to build the file path.
                if (item.Designado != null) {
                    var emailDraft = new EmailDraft() {
                        Files = [],
                    };
                    emailDraft.Name = item.Designado.NomeReduzido;
                    emailDraft.Subject = draft.Name;
                    emailDraft.Body = DocumentHelper.MailMergeToHtml(draft.Template, item);
                    emailDraft.Destinations = new string[] { item.Designado.Contato.Email };


                    // Each PDF goes into a folder from Util.DiretorioEscolaMinisterioReino for the
                    // item's Escola and "Turma {Numero}".
                    string dir = Util.DiretorioEscolaMinisterioReino(item.Turma.Escola, $"Turma {item.Turma.Numero}");
                    string path = item.Programa.Numero == 0 ? Path.Combine(dir, Util.NormalizeFilename(item.Programa.Tema + ".pdf")) : Path.Combine(dir, Util.NormalizeFilename($"{item.Programa.Numero} - {item.Programa.Tema}.pdf"));
                    ReportHelper.CreateFile(reportStorage, report, path, [item], application);
                    emailDraft.Files.Add(new(path));
                    r.Add(emailDraft);
                }
            }

            return r;
        }

        /// <summary>
        /// Annual meeting parts: drafts use config.EmailPreDesignacao and may attach numbered files
        /// from config.PastaPreDiscursos; parts without a Designado are skipped. The report check
        /// sits inside the loop, so it only runs once a designated part is reached.
        /// </summary>
        internal static List<EmailDraft> CreateEmails(IReportStorage reportStorage, IEnumerable<ReuniaoAnualParteProgramaDesignacao> partes, Configuracao config, XafApplication application) {
            var r = new List<EmailDraft>();

            if (partes.Count() == 0)
                return r;
            // The output folder comes from the first part's Evento and is shared by every part.
            var dir = Util.DiretorioReuniaoAnual(partes.FirstOrDefault().Parte.Evento, null);

            foreach (var parte in partes) {
                if (parte.Designado != null) {
                    var draft = CreateDraft(config.EmailPreDesignacao, config.PastaPreDiscursos, parte);
                    string path = parte.Programa.Numero == 0 ? Path.Combine(dir, Util.NormalizeFilename(parte.Programa.Tema + ".pdf")) : Path.Combine(dir, Util.NormalizeFilename($"{parte.Programa.Numero} - {parte.Programa.Tema}.pdf"));
                    var report = config.DesignacaoPreAssembleia;
                    if (report == null) {
                        application.ShowViewStrategy.ShowMessage("O relatório de Designação da Reunião Anual não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                        return null;
                    }
                    ReportHelper.CreateFile(reportStorage, report, path, [parte], application);
                    draft.Files.Add(new(path));
                    r.Add(draft);
                }
            }

            return r;
        }

        /// <summary>
        /// Shared by the attachment-free overloads and the congress-person overload: merges the
        /// template against data and addresses the draft to a single email.
        /// </summary>
        static EmailDraft CreateDraft<T>(ModeloEmail modeloEmail, T data, string name, string contactEmail) {
            var r = new EmailDraft() {
                Files = [],
            };

            r.Name = name;
            r.Subject = modeloEmail.Name;
            r.Body = DocumentHelper.MailMergeToHtml(modeloEmail.Template, data);
            r.Destinations = new string[] { contactEmail };
            return r;
        }

        /// <summary>
        /// Name and address come from the group key, but the body is merged against the person's
        /// first programme only.
        /// </summary>
        static EmailDraft CreateDraft(ModeloEmail modeloEmail, IGrouping<CongressoPessoa, CongressoPrograma> parte) {
            var r = new EmailDraft() {
                Files = [],
            };
            r.Name = parte.Key.Nome;
            r.Subject = modeloEmail.Name;
            r.Body = DocumentHelper.MailMergeToHtml(modeloEmail.Template, parte.FirstOrDefault());
            r.Destinations = new string[] { parte.Key.Contato.Email };
            return r;
        }

        static EmailDraft CreateDraft(ModeloEmail modeloEmail, CongressoPrograma parte, Configuracao config) {
            var r = new EmailDraft() {
                Files = [],
            };
            r.Name = parte.Designado.Nome;
            r.Subject = modeloEmail.Name;
            r.Body = DocumentHelper.MailMergeToHtml(modeloEmail.Template, parte);
            r.Destinations = new string[] { parte.Designado.Contato.Email };
            return r;
        }

        /// <summary>
        /// When the programme number is positive, attaches every file
        /// FileSearchHelper.GetFilesWithPattern finds for that number in pastaDiscursos, then
        /// CO-90_T.pdf from the same folder if it exists; a zero number leaves Files empty.
        /// </summary>
        static EmailDraft CreateDraft(ModeloEmail modeloEmail, string pastaDiscursos, ReuniaoAnualParteProgramaDesignacao parte) {
            var r = new EmailDraft() {
                Files = [],
            };
            r.Name = parte.Designado.NomeReduzido;
            r.Subject = modeloEmail.Name;
            r.Body = DocumentHelper.MailMergeToHtml(modeloEmail.Template, parte);
            r.Destinations = new string[] { parte.Designado.Contato.Email };
            if (parte.MeetingTimerPrograma.Numero > 0) {
                r.Files.AddRange(FileSearchHelper.GetFilesWithPattern(pastaDiscursos, parte.MeetingTimerPrograma.Numero).Select(s => new EmailAttachment(s)));
                string fileAnuncio = Path.Combine(pastaDiscursos, "CO-90_T.pdf");
                if (File.Exists(fileAnuncio))
                    r.Files.Add(new(fileAnuncio));
            }
            return r;
        }

        /// <summary>
        /// Same steps as the annual meeting overload, accepting any IMeetingTimerDesignacao;
        /// numbered files come first, CO-90_T.pdf last.
        /// </summary>
        static EmailDraft CreateDraft(ModeloEmail modeloEmail, string pastaDiscursos, IMeetingTimerDesignacao parte) {
            var r = new EmailDraft() {
                Files = [],
            };
            r.Name = parte.Designado.NomeReduzido;
            r.Subject = modeloEmail.Name;
            r.Body = DocumentHelper.MailMergeToHtml(modeloEmail.Template, parte);
            r.Destinations = new string[] { parte.Designado.Contato.Email };
            if (parte.MeetingTimerPrograma.Numero > 0) {
                r.Files.AddRange(FileSearchHelper.GetFilesWithPattern(pastaDiscursos, parte.MeetingTimerPrograma.Numero).Select(s => new EmailAttachment(s)));
                string fileAnuncio = Path.Combine(pastaDiscursos, "CO-90_T.pdf");
                if (File.Exists(fileAnuncio))
                    r.Files.Add(new(fileAnuncio));
            }
            return r;
        }
    }
}
