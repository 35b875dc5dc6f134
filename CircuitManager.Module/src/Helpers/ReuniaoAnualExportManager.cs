/*
 * Converts an annual meeting and its programs to and from indented JSON, using the object space
 * given to the constructor. Export flattens each program into a model, keeping the participation
 * by abbreviation and the style by key. Import creates new objects, resolves those references
 * through PreencherPrograma and commits the object space once. The file methods wrap the string
 * methods with UTF-8 reads and writes.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.Helpers;

/// <summary>
/// Gerenciador de exportação/importação de RAP no formato JSON
/// </summary>
public class ReuniaoAnualExportManager
{
  private readonly IObjectSpace _objectSpace;

  public ReuniaoAnualExportManager(IObjectSpace objectspace)
  {
    _objectSpace = objectspace ?? throw new ArgumentNullException(nameof(objectspace));
  }

  /// <summary>
  /// Exporta uma RAP para formato JSON
  /// </summary>
  public string ExportarParaJson(ReuniaoAnual reuniao)
  {
    if (reuniao == null)
      throw new ArgumentNullException(nameof(reuniao));

    var model = new ReuniaoAnualExportModel
    {
      Tema = reuniao.Tema,
      AnoInicial = reuniao.AnoInicial,
      AnoFinal = reuniao.AnoFinal
    };

    // Ordena os programas por tempo de início
    foreach (var programa in reuniao.Programas.OrderBy(p => p.Inicio))
    {
      var programaModel = new AssembleiaProgramaExportModel
      {
        Numero = programa.Numero,
        Inicio = programa.Inicio.ToString(),
        Duracao = programa.Duracao,
        Tema = programa.Tema,
        Participacao = programa.Participacao?.Abreviatura,
        Exibir = programa.Exibir,
        Destacar = programa.Destacar,
        ExibirDetalhes = programa.ExibirDetalhes,
        ExibirHora = programa.ExibirHora
      };

      if (programa.Estilo != null)
      {
        programaModel.EstiloId = programa.Estilo.Oid;
      }

      model.Programas.Add(programaModel);
    }

    var options = new JsonSerializerOptions
    {
      WriteIndented = true,
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    return JsonSerializer.Serialize(model, options);
  }

  /// <summary>
  /// Exporta uma RAP para arquivo JSON
  /// </summary>
  public void ExportarParaArquivo(ReuniaoAnual reuniao, string caminhoArquivo)
  {
    var json = ExportarParaJson(reuniao);
    File.WriteAllText(caminhoArquivo, json, Encoding.UTF8);
  }

  /// <summary>
  /// Importa RAP de formato JSON e retorna o objeto criado
  /// </summary>
  public ReuniaoAnual ImportarDeJson(string json)
  {
    if (string.IsNullOrWhiteSpace(json))
      throw new ArgumentException("Arquivo não pode ser vazio", nameof(json));

    // Case-insensitive names let "tema" and "Tema" map to the same model property.
    var options = new JsonSerializerOptions
    {
      PropertyNameCaseInsensitive = true
    };

    var model = JsonSerializer.Deserialize<ReuniaoAnualExportModel>(json, options);
    // Deserialize returns null for the JSON literal null, which is rejected here.
    if (model == null)
      throw new InvalidOperationException("Falha ao deserializar o JSON");

    // Cria novo objeto RAP
    var reuniao = _objectSpace.CreateObject<ReuniaoAnual>();
    reuniao.Tema = model.Tema;
    reuniao.AnoInicial = model.AnoInicial;
    reuniao.AnoFinal = model.AnoFinal;

    // Importa programas
    foreach (var programaModel in model.Programas)
    {
      var programa = _objectSpace.CreateObject<ReuniaoAnualPrograma>();
      PreencherPrograma(_objectSpace, programa, programaModel);
      reuniao.Programas.Add(programa);
    }

    // The commit comes only after every program is filled. If any program throws first, this call
    // commits nothing.
    reuniao.Save();
    _objectSpace.CommitChanges();

    return reuniao;
  }

  /// <summary>
  /// Importa RAP de arquivo JSON e retorna o objeto criado
  /// </summary>
  public ReuniaoAnual ImportarDeArquivo(string caminhoArquivo)
  {
    if (!File.Exists(caminhoArquivo))
      throw new FileNotFoundException("Arquivo não encontrado", caminhoArquivo);

    var json = File.ReadAllText(caminhoArquivo, Encoding.UTF8);

    return ImportarDeJson(json);
  }

  /// <summary>
  /// Every field is overwritten from the model, including both references, which become null when
  /// the model has none. The object space is a parameter, so any IMeetingTimerPrograma can be
  /// filled.
  /// </summary>
  internal static void PreencherPrograma(IObjectSpace objectSpace, IMeetingTimerPrograma programa, AssembleiaProgramaExportModel programaModel)
  {
    programa.Numero = programaModel.Numero;
    // Text that is not a valid TimeSpan throws FormatException, which stops the import before the
    // commit.
    programa.Inicio = TimeSpan.Parse(programaModel.Inicio);
    programa.Duracao = programaModel.Duracao;
    programa.Tema = programaModel.Tema;
    programa.Exibir = programaModel.Exibir;
    programa.Destacar = programaModel.Destacar;
    programa.ExibirDetalhes = programaModel.ExibirDetalhes;
    programa.ExibirHora = programaModel.ExibirHora;

    if (!string.IsNullOrEmpty(programaModel.Participacao))
    {
      // An abbreviation with no matching Participacao leaves the reference null.
      programa.Participacao = objectSpace.FindObject<Participacao>(new BinaryOperator("Abreviatura", programaModel.Participacao));
    }
    else
    {
      programa.Participacao = null;
    }

    if (programaModel.EstiloId.HasValue)
    {
      // The style is looked up by the exported Oid, so it is kept only when the importing database
      // has a style with that same key.
      programa.Estilo = objectSpace.GetObjectByKey<MeetingTimerStyle>(programaModel.EstiloId.Value);
    }
    else
    {
      programa.Estilo = null;
    }
  }
}
