using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.Helpers;
/// <summary>
/// Exports a school program to JSON and imports it into an existing EscolaMinisterioReino. Items
/// carry no day, only a start time.
/// </summary>
public class EscolaMinisterioReinoExportManager
{
    private readonly IObjectSpace _objectSpace;

    public EscolaMinisterioReinoExportManager(IObjectSpace objectspace)
    {
        _objectSpace = objectspace ?? throw new ArgumentNullException(nameof(objectspace));
    }

    /// <summary>
    /// Exporta o programa da escola para um JSON
    /// </summary>
    /// <param name="escola">Instância da escola</param>
    /// <returns>JSON com o programa da escola</returns>
    public string ExportarParaJson(EscolaMinisterioReino escola)
    {
        if (escola == null)
            throw new ArgumentNullException(nameof(escola));

        var exportModel = new EscolaMinisterioReinoExportModel
        {
            Ano = escola.Ano,
            Para = escola.Para,
        };

        // Ordered by start time only. Import does not depend on this order.
        foreach (var programa in escola.Programas.OrderBy(p => p.Inicio))
        {
            // Import hands each item to ReuniaoAnualExportManager.PreencherPrograma. The fields
            // written here must stay readable by it.
            var programaExport = new AssembleiaProgramaExportModel
            {
                Numero = programa.Numero,
                Inicio = programa.Inicio.ToString(),
                Duracao = programa.Duracao,
                Tema = programa.Tema,
                Participacao = programa.Participacao?.Abreviatura,
                Exibir = programa.Exibir,
                Destacar = programa.Destacar,
                ExibirDetalhes = programa.ExibirDetalhes,
                ExibirHora = programa.ExibirHora,
            };
            // The style goes out as its Oid. It maps back only where a style with that key exists.
            if (programa.Estilo != null)
                programaExport.EstiloId = programa.Estilo.Oid;
            exportModel.Programas.Add(programaExport);
        }

        // Null properties are omitted. Relaxed escaping keeps accented text readable.
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        return JsonSerializer.Serialize(exportModel, options);
    }

    /// <summary>
    /// Exporta o programa da escola para um arquivo JSON
    /// </summary>
    /// <param name="escola">Instância da escola</param>
    /// <param name="caminhoArquivo">Caminho onde salvar o arquivo</param>
    public void ExportarParaArquivo(EscolaMinisterioReino escola, string caminhoArquivo)
    {
        var json = ExportarParaJson(escola);
        File.WriteAllText(caminhoArquivo, json, Encoding.UTF8);
    }

    /// <summary>
    /// Importa o programa da escola de um JSON
    /// </summary>
    /// <param name="escolaExistente">Objeto EscolaMinisterioReino existente no banco</param>
    /// <param name="json">JSON string para importar</param>
    /// <returns>Escola atualizada com os dados do JSON</returns>
    public EscolaMinisterioReino ImportarDeJson(EscolaMinisterioReino escolaExistente, string json)
    {
        if (escolaExistente == null)
            throw new ArgumentNullException(nameof(escolaExistente));

        if (string.IsNullOrWhiteSpace(json))
            throw new ArgumentException("Arquivo não pode ser vazio", nameof(json));

        // Case-insensitive matching lets differently cased property names still bind.
        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        var importObj = JsonSerializer.Deserialize<EscolaMinisterioReinoExportModel>(json, jsonOptions);

        if (importObj == null)
            throw new InvalidOperationException("Falha ao deserializar o JSON");
        // Only the program list is applied. Ano and Para in the JSON leave the escola unchanged.
        foreach (var programaModel in importObj.Programas)
        {
            // An invalid Inicio throws FormatException, and nothing is committed.
            var inicioTimeSpan = TimeSpan.Parse(programaModel.Inicio);

            // Buscar programa existente por Numero ou por Numero+Inicio
            var programaExistente = programaModel.Numero > 0
                ? escolaExistente.Programas.FirstOrDefault(p =>
                    p.Numero == programaModel.Numero)
                : null;

            // Reached for a Numero of zero or less, or when a positive Numero found no match. In
            // that case it requires the same number plus the same start time. Items absent from
            // the JSON are never removed.
            programaExistente ??= escolaExistente.Programas.FirstOrDefault(p =>
                p.Numero == programaModel.Numero &&
                p.Inicio == inicioTimeSpan);

            if (programaExistente == null)
            {
                programaExistente = _objectSpace.CreateObject<EscolaMinisterioReinoPrograma>();
                escolaExistente.Programas.Add(programaExistente);
            }

            ReuniaoAnualExportManager.PreencherPrograma(_objectSpace, programaExistente, programaModel);
        }

        // A single commit happens after all items are applied.
        escolaExistente.Save();
        _objectSpace.CommitChanges();

        return escolaExistente;
    }

    /// <summary>
    /// Importa o programa da escola de um arquivo JSON
    /// </summary>
    /// <param name="escolaExistente">Objeto EscolaMinisterioReino existente no banco</param>
    /// <param name="caminhoArquivo">Caminho do arquivo JSON</param>
    /// <returns>Escola atualizada com os dados do arquivo</returns>
    public EscolaMinisterioReino ImportarDeArquivo(EscolaMinisterioReino escolaExistente, string caminhoArquivo)
    {
        if (escolaExistente == null)
            throw new ArgumentNullException(nameof(escolaExistente));

        if (!File.Exists(caminhoArquivo))
            throw new FileNotFoundException("Arquivo não encontrado", caminhoArquivo);

        var json = File.ReadAllText(caminhoArquivo, Encoding.UTF8);

        return ImportarDeJson(escolaExistente, json);
    }
}
