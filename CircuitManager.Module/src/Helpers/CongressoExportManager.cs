/*
 * Converts a congress's program list to and from indented JSON through CongressoExportModel and
 * CongressoProgramaExportModel. On import, the object space given to the constructor creates,
 * looks up and commits the objects. Export turns each program's date into a 1-based day number
 * relative to StartDate, its style into the style's Oid and its participation into its
 * Abreviatura; import reverses each of these against the target congress. Import changes only the
 * colors and the programs: Tema and ServiceYear in the JSON are ignored, and programs absent from
 * the JSON stay in place. The file variants wrap the string variants with UTF-8 file I/O.
 */
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.Helpers;
public class CongressoExportManager
{
    /// <summary>
    /// Used by every import call: it creates new programs, resolves Participacao and Estilo, and
    /// receives the final commit.
    /// </summary>
    private readonly IObjectSpace _objectSpace;

    public CongressoExportManager(IObjectSpace objectspace)
    {
        _objectSpace = objectspace ?? throw new ArgumentNullException(nameof(objectspace));
    }

    /// <summary>
    /// Exporta o programa do congresso para um JSON
    /// </summary>
    /// <param name="congresso">Instância do congresso</param>
    /// <returns>JSON com o programa do congresso</returns>
    public string ExportarParaJson(Congresso congresso)
    {
        if (congresso == null)
            throw new ArgumentNullException(nameof(congresso));

        // Colors are written as HTML color strings so that AtualizarProgramaCongresso can read
        // them back with ColorTranslator.FromHtml.
        var exportModel = new CongressoExportModel
        {
            Tema = congresso.Tema,
            ServiceYear = congresso.ServiceYear,
            CorFundo = ColorTranslator.ToHtml(congresso.CorFundo),
            CorContraste = ColorTranslator.ToHtml(congresso.CorContraste),
        };

        var primeiraData = congresso.StartDate;

        // Sorting by date and then start time only fixes the order of entries in the JSON; import
        // matching does not depend on it.
        foreach (var programa in congresso.Programas.OrderBy(p => p.Data).ThenBy(p => p.Inicio))
        {
            // Day numbers are 1-based offsets from StartDate and ignore the time of day: with
            // StartDate on the 10th, a program dated the 12th gets Dia 3, and one dated before
            // StartDate gets 0 or less. Import rebuilds the date from the congress's current
            // StartDate, so moving StartDate shifts every imported program with it.
            var diaCalculado = (programa.Data.Date - primeiraData.Date).Days + 1;
            var programaExport = new CongressoProgramaExportModel
            {
                Dia = diaCalculado,
                Numero = programa.Numero,
                Inicio = programa.Inicio.ToString(),
                Duracao = programa.Duracao,
                TemaDestaque = programa.TemaDestaque,
                Tema = programa.Tema,
                Serie = programa.Serie,
                Video = programa.Video,
                Visitante = programa.Visitante,
                Participacao = programa.Participacao?.Abreviatura,
                Gravado = programa.Gravado,
                ExibirDetalhes = programa.ExibirDetalhes,
                ExibirHora = programa.ExibirHora,
                Destacar = programa.Destacar,
                Exibir = programa.Exibir
            };

            // Without a style, EstiloId stays null and is omitted, and import then clears the
            // program's Estilo.
            if (programa.Estilo != null)
            {
                programaExport.EstiloId = programa.Estilo.Oid;
            }

            exportModel.Programas.Add(programaExport);
        }

        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        return JsonSerializer.Serialize(exportModel, options);
    }

    /// <summary>
    /// Exporta o programa do congresso para um arquivo JSON
    /// </summary>
    /// <param name="congresso">Instância do congresso</param>
    /// <param name="caminhoArquivo">Caminho onde salvar o arquivo</param>
    public void ExportarParaArquivo(Congresso congresso, string caminhoArquivo)
    {
        // Exceptions from serialization or from File.WriteAllText propagate, and an existing file
        // at the path is overwritten.
        var json = ExportarParaJson(congresso);
        File.WriteAllText(caminhoArquivo, json, Encoding.UTF8);
    }

    /// <summary>
    /// Importa o programa do congresso de um JSON
    /// </summary>
    /// <param name="congressoExistente">Objeto Congresso existente no banco</param>
    /// <param name="json">JSON string para importar</param>
    /// <returns>Congresso atualizado com os dados do JSON</returns>
    public Congresso ImportarDeJson(Congresso congressoExistente, string json)
    {
        if (congressoExistente == null)
            throw new ArgumentNullException(nameof(congressoExistente));

        if (string.IsNullOrWhiteSpace(json))
            throw new ArgumentException("Arquivo não pode ser vazio", nameof(json));

        // Property names are matched case-insensitively, so JSON with either the export's names or
        // camelCase names is accepted.
        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        var importObj = JsonSerializer.Deserialize<CongressoExportModel>(json, jsonOptions);

        // Deserialize returns null for the JSON literal null; malformed JSON throws JsonException
        // before this check is reached.
        if (importObj == null)
            throw new InvalidOperationException("Falha ao deserializar o JSON");

        // All programs are updated in memory first and committed once. CommitChanges persists
        // every pending change in the object space, including newly created programs, not only
        // this congress.
        AtualizarProgramaCongresso(congressoExistente, importObj);
        congressoExistente.Save();
        _objectSpace.CommitChanges();

        return congressoExistente;
    }

    /// <summary>
    /// Importa o programa do congresso de um arquivo JSON
    /// </summary>
    /// <param name="congressoExistente">Objeto Congresso existente no banco</param>
    /// <param name="caminhoArquivo">Caminho do arquivo JSON</param>
    /// <returns>Congresso atualizado com os dados do arquivo</returns>
    public Congresso ImportarDeArquivo(Congresso congressoExistente, string caminhoArquivo)
    {
        if (congressoExistente == null)
            throw new ArgumentNullException(nameof(congressoExistente));

        // Checked before reading so that a missing path raises FileNotFoundException with the path
        // attached.
        if (!File.Exists(caminhoArquivo))
            throw new FileNotFoundException("Arquivo não encontrado", caminhoArquivo);

        var json = File.ReadAllText(caminhoArquivo, Encoding.UTF8);

        return ImportarDeJson(congressoExistente, json);
    }

    private void AtualizarProgramaCongresso(Congresso congresso, CongressoExportModel model)
    {
        // An empty or missing color in the JSON keeps the congress's current color.
        if (!string.IsNullOrEmpty(model.CorFundo))
            congresso.CorFundo = ColorTranslator.FromHtml(model.CorFundo);
        if (!string.IsNullOrEmpty(model.CorContraste))
            congresso.CorContraste = ColorTranslator.FromHtml(model.CorContraste);
        
        // The time of day is dropped so that rebuilt dates fall at midnight and compare equal to
        // p.Data.Date in AtualizarPartes.
        var primeiraData = congresso.StartDate.Date;
        var programasOrdenados = model.Programas.ToList();

        AtualizarPartes(congresso, programasOrdenados, primeiraData);
    }

    private void AtualizarPartes(Congresso congresso, List<CongressoProgramaExportModel> programas, DateTime primeiraData)
    {
        foreach (var programaModel in programas)
        {
            // This is the inverse of the export's day number: Dia 1 maps to StartDate and Dia 3 to
            // two days later. If Inicio does not parse as a TimeSpan, a FormatException stops the
            // import before CommitChanges runs.
            var dataReal = primeiraData.AddDays(programaModel.Dia - 1);
            var inicioTimeSpan = TimeSpan.Parse(programaModel.Inicio);

            // A positive Numero matches by Numero alone and takes the first program with that
            // number if there are several. For Numero 0 or below, the fallback also requires the
            // same date and start: Numero 0, Dia 2, Inicio 09:30:00 matches only an unnumbered
            // program on StartDate plus one day at 09:30.
            var programaExistente = programaModel.Numero > 0
                ? congresso.Programas.FirstOrDefault(p => p.Numero == programaModel.Numero)
                : null;

            programaExistente ??= congresso.Programas.FirstOrDefault(p =>
                p.Numero == programaModel.Numero &&
                p.Data.Date == dataReal &&
                p.Inicio == inicioTimeSpan);

            // With no match, a new program is created in the object space, attached to the
            // congress and then filled in below like an existing one.
            if (programaExistente == null)
            {
                programaExistente = _objectSpace.CreateObject<CongressoPrograma>();
                congresso.Programas.Add(programaExistente);
            }

            // Every field is overwritten, including Data and Inicio, so a program matched by
            // Numero moves to the JSON's day and time.
            programaExistente.Data = dataReal;
            programaExistente.Inicio = inicioTimeSpan;
            programaExistente.Numero = programaModel.Numero;
            programaExistente.Duracao = programaModel.Duracao;
            programaExistente.TemaDestaque = programaModel.TemaDestaque;
            programaExistente.Tema = programaModel.Tema;
            programaExistente.Serie = programaModel.Serie;
            programaExistente.Video = programaModel.Video;
            programaExistente.Visitante = programaModel.Visitante;
            programaExistente.Gravado = programaModel.Gravado;
            programaExistente.ExibirDetalhes = programaModel.ExibirDetalhes;
            programaExistente.ExibirHora = programaModel.ExibirHora;
            programaExistente.Destacar = programaModel.Destacar;
            programaExistente.Exibir = programaModel.Exibir;

            // Participacao is resolved by Abreviatura. An empty value, or one that matches no
            // Participacao, leaves the program without one.
            if (!string.IsNullOrEmpty(programaModel.Participacao))
            {
                programaExistente.Participacao = _objectSpace.FindObject<BusinessObjects.Eventos.Participacao>(
                    new DevExpress.Data.Filtering.BinaryOperator("Abreviatura", programaModel.Participacao));
            }
            else
            {
                programaExistente.Participacao = null;
            }

            // EstiloId is looked up as a MeetingTimerStyle key; when it is absent, the style is
            // cleared.
            if (programaModel.EstiloId.HasValue)
            {
                programaExistente.Estilo = _objectSpace.GetObjectByKey<BusinessObjects.Eventos.MeetingTimerStyle>(programaModel.EstiloId.Value);
            }
            else
            {
                programaExistente.Estilo = null;
            }
        }
    }
}
