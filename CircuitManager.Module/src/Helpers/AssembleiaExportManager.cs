/*
 * Converts an Assembleia and its programs to indented JSON and back, using AssembleiaExportModel
 * as the shape of the JSON. Export turns each program's references into portable keys, the
 * Participacao abbreviation and the style Oid. Import resolves those keys against the injected
 * object space. Import always creates a new Assembleia with new programs and commits, so each call
 * adds records and never matches or merges existing ones. The file methods only wrap the string
 * methods with UTF-8 reads and writes.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Models;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Helpers
{
    /// <summary>
    /// Manager para exportar/importar assembleias em JSON
    /// </summary>
    public class AssembleiaExportManager
    {
        /// <summary>
        /// Used only on import, to create objects, look up Participacao and style references, and
        /// commit.
        /// </summary>
        private readonly IObjectSpace _objectSpace;

        public AssembleiaExportManager(IObjectSpace objectspace)
        {
            _objectSpace = objectspace ?? throw new ArgumentNullException(nameof(objectspace));
        }

        /// <summary>
        /// Exportar assembleia para JSON
        /// </summary>
        public string ExportarParaJson(Assembleia assembleia)
        {
            if (assembleia == null)
                throw new ArgumentNullException(nameof(assembleia));

            // The six scalar fields are copied one to one, and PreencherAssembleia reads the same
            // six back.
            var exportModel = new AssembleiaExportModel
            {
                Tema = assembleia.Tema,
                AnoInicial = assembleia.AnoInicial,
                AnoFinal = assembleia.AnoFinal,
                TemaPreAssembleia = assembleia.TemaPreAssembleia,
                Texto = assembleia.Texto,
                Representante = assembleia.Representante
            };


            // Programs are written in start-time order, so the JSON lists them chronologically
            // whatever order the collection holds.
            foreach (var programa in assembleia.Programas.OrderBy(p => p.Inicio))
            {
                // Inicio is written with TimeSpan.ToString, e.g. nine thirty becomes "09:30:00",
                // which TimeSpan.Parse in PreencherAssembleia reads back. Participacao is stored
                // by its abbreviation and is null when the program has none.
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
                    ExibirHora = programa.ExibirHora,
                };

                // Without a style EstiloId stays unset, and the WhenWritingNull option below
                // leaves it out of the JSON, so import leaves Estilo empty.
                if (programa.Estilo != null)
                    programaModel.EstiloId = programa.Estilo.Oid;

                exportModel.Programas.Add(programaModel);
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping // ✅ Mantém caracteres Unicode
            };

            return JsonSerializer.Serialize(exportModel, options);
        }

        /// <summary>
        /// Exportar assembleia para arquivo JSON
        /// </summary>
        public void ExportarParaArquivo(Assembleia assembleia, string caminhoArquivo)
        {
            // A null assembleia throws here before the file is touched. Encoding.UTF8 writes a
            // byte order mark, which the UTF-8 read in ImportarDeArquivo accepts.
            var json = ExportarParaJson(assembleia);
            System.IO.File.WriteAllText(caminhoArquivo, json, Encoding.UTF8);
        }

        /// <summary>
        /// Importar assembleia de JSON
        /// </summary>
        public Assembleia ImportarDeJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("Arquivo não pode ser vazio", nameof(json));

            // Property names match regardless of case, so keys in camelCase or any other casing
            // still deserialize.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
            };

            // Deserialize returns null for the literal JSON null, which becomes an
            // InvalidOperationException; malformed JSON throws JsonException from the serializer
            // itself.
            var exportModel = JsonSerializer.Deserialize<AssembleiaExportModel>(json, options);
            if (exportModel == null)
                throw new InvalidOperationException("Falha ao deserializar o JSON");

            // A new Assembleia is always created, so importing the same JSON twice yields two
            // copies. The commit persists it together with every program created in
            // PreencherAssembleia.
            var assembleia = _objectSpace.CreateObject<Assembleia>();
            PreencherAssembleia(assembleia, exportModel);
            assembleia.Save();
            _objectSpace.CommitChanges();
            return assembleia;
        }

        /// <summary>
        /// Importar assembleia de arquivo JSON
        /// </summary>
        public Assembleia ImportarDeArquivo(string caminhoArquivo)
        {
            // Checked first so that a missing path reports FileNotFoundException carrying the
            // path.
            if (!System.IO.File.Exists(caminhoArquivo))
                throw new System.IO.FileNotFoundException("Arquivo não encontrado", caminhoArquivo);

            var json = System.IO.File.ReadAllText(caminhoArquivo, Encoding.UTF8);
            return ImportarDeJson(json);
        }

        /// <summary>
        /// Preencher assembleia com dados do model
        /// </summary>
        private void PreencherAssembleia(Assembleia assembleia, AssembleiaExportModel model)
        {
            assembleia.Tema = model.Tema;
            assembleia.AnoInicial = model.AnoInicial;
            assembleia.AnoFinal = model.AnoFinal;
            // TemaPreAssembleia is read on import and written by ExportarParaJson, so it survives a
            // round trip through this class.
            assembleia.TemaPreAssembleia = model.TemaPreAssembleia;
            assembleia.Texto = model.Texto;
            assembleia.Representante = model.Representante;


            foreach (var programaModel in model.Programas)
            {
                var programa = _objectSpace.CreateObject<AssembleiaPrograma>();
                programa.Numero = programaModel.Numero;
                // A missing or badly formatted Inicio throws here, which aborts the import before
                // CommitChanges and leaves the objects created so far uncommitted in the object
                // space.
                programa.Inicio = TimeSpan.Parse(programaModel.Inicio);
                programa.Duracao = programaModel.Duracao;
                programa.Tema = programaModel.Tema;
                programa.Exibir = programaModel.Exibir;
                programa.Destacar = programaModel.Destacar;
                programa.ExibirDetalhes = programaModel.ExibirDetalhes;
                programa.ExibirHora = programaModel.ExibirHora;

                // Looked up by abbreviation, the key written on export; when no Participacao has
                // that abbreviation FindObject yields null and the program stays without one.
                if (!string.IsNullOrEmpty(programaModel.Participacao))
                {
                    programa.Participacao = _objectSpace.FindObject<Participacao>(new BinaryOperator("Abreviatura", programaModel.Participacao));
                }

                // Resolved by the exported Oid, so a style only matches in a database where that
                // key exists.
                if (programaModel.EstiloId.HasValue)
                {
                    programa.Estilo = _objectSpace.GetObjectByKey<MeetingTimerStyle>(programaModel.EstiloId.Value);
                }

                // Adding the program to the collection links it to this Assembleia for the commit
                // in ImportarDeJson.
                assembleia.Programas.Add(programa);
            }
        }
    }
}
