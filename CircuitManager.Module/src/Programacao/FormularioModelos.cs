/*
 * Defines the shapes, serialized with System.Text.Json, in which the visit form travels to the
 * mobile app and comes back. FormularioDados is the root: it holds the visit header, the meeting
 * times, one list for each kind of activity, the orientations and the ids in Removidos. Each
 * activity item carries its own Guid Id. Two members bend the default JSON mapping: Lembretes goes
 * through a converter that tolerates anything that is not an array, and a reminder's icon enum
 * travels as a lowercase name.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Programacao
{
    // Forma em que o app móvel mostra e recebe o formulário da visita.

    /// <summary>Dia e hora das reuniões do meio e do fim de semana.</summary>
    public sealed class FormularioReunioes
    {
        /// <summary>
        /// Nullable day numbers let an absent day stay null instead of defaulting to 0.
        /// </summary>
        public int? MeioDia { get; set; }
        public string MeioHora { get; set; }
        public int? FimDia { get; set; }
        public string FimHora { get; set; }
    }

    public sealed class FormularioCampo
    {
        public Guid Id { get; set; }
        public int Dia { get; set; }
        public DateTime Data { get; set; }

        // Campo de um período só: a hora e o local totais.
        // Campo de manhã e tarde: cada período guarda a hora e o local em que ele sai.
        public string Hora { get; set; }
        public string Local { get; set; }
        public string HoraManha { get; set; }
        public string LocalManha { get; set; }
        public string HoraTarde { get; set; }
        public string LocalTarde { get; set; }
    }

    public sealed class FormularioPastoreio
    {
        public Guid Id { get; set; }
        public int Dia { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        public string Acompanhante { get; set; }
        public string Local { get; set; }
        public string Endereco { get; set; }
        public string Publicador { get; set; }
        public string Comentarios { get; set; }
    }

    public sealed class FormularioEstudo
    {
        public Guid Id { get; set; }
        public int Casal { get; set; }
        public int Pessoa { get; set; }
        public int Dia { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        public string Publicador { get; set; }
        public string Telefone { get; set; }
        public string Publicacao { get; set; }
        public string Local { get; set; }
        public string Endereco { get; set; }
    }

    public sealed class FormularioRefeicao
    {
        public Guid Id { get; set; }
        public int Casal { get; set; }
        public int Dia { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        public string Observacao { get; set; }
        public string Anfitriao { get; set; }
        public string Telefone { get; set; }
        public string Endereco { get; set; }
    }

    public sealed class FormularioPauta
    {
        public Guid Id { get; set; }
        public bool Nova { get; set; }
        public string Assunto { get; set; }
        public string Fonte { get; set; }
        public string QuemSugeriu { get; set; }
    }

    public sealed class FormularioRecomendacao
    {
        public Guid Id { get; set; }
        public bool Nova { get; set; }
        public string Nome { get; set; }
        public string Nascimento { get; set; }
        public string Batismo { get; set; }
        public int? Para { get; set; }
        public int? Tipo { get; set; }
        public bool Casado { get; set; }
        public bool Filhos { get; set; }
        public bool Adoracao { get; set; }
        public bool RecomendadoAntes { get; set; }
        public bool Removido { get; set; }
        public string Descricao { get; set; }
    }

    // Orientações da visita: pauta, recomendações, última visita e lembretes.
    public sealed class FormularioOrientacoes
    {
        public string Pauta { get; set; }
        public string Recomendacoes { get; set; }
        public string UltimaVisita { get; set; }

        /// <summary>
        /// The converter is bound to this property only, so the inner Deserialize and Serialize
        /// calls use the default list handling and do not loop back into it.
        /// </summary>
        [JsonConverter(typeof(LembretesConverter))]
        public List<FormularioLembrete> Lembretes { get; set; } = new();

        // Aceita só uma lista; qualquer outro valor vira uma lista vazia.
        private sealed class LembretesConverter : JsonConverter<List<FormularioLembrete>>
        {
            /// <summary>
            /// With HandleNull true, a JSON null reaches Read instead of being assigned directly,
            /// so it also becomes an empty list rather than null.
            /// </summary>
            public override bool HandleNull => true;

            public override List<FormularioLembrete> Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                // For an array, the reader is handed on positioned at StartArray, and the
                // deserializer consumes it through the matching EndArray.
                if (reader.TokenType == System.Text.Json.JsonTokenType.StartArray)
                    return System.Text.Json.JsonSerializer.Deserialize<List<FormularioLembrete>>(ref reader, options);
                // Skip jumps past a whole object so the reader ends on its closing token; for a
                // scalar or null it leaves the reader on that token, which is where Read must
                // stop.
                reader.Skip();
                return new List<FormularioLembrete>();
            }

            public override void Write(System.Text.Json.Utf8JsonWriter writer, List<FormularioLembrete> value, System.Text.Json.JsonSerializerOptions options)
            {
                // Serializing a null list writes JSON null; reading that back yields an empty
                // list.
                System.Text.Json.JsonSerializer.Serialize(writer, value, options);
            }
        }
    }

    public sealed class FormularioLembrete
    {
        /// <summary>
        /// Hidden from JSON so that the icon is only written and read through NomeIcone.
        /// </summary>
        [JsonIgnore]
        public LembreteIcone Icone { get; set; }

        // Nome do ícone em minúsculas. Ao ler, aceita maiúsculas ou minúsculas; um nome que não
        // se reconhece vira pendência.
        [JsonPropertyName("icone")]
        public string NomeIcone
        {
            // The enum member name lowercased, e.g. Pendencia becomes "pendencia".
            get => Icone.ToString().ToLowerInvariant();
            // A null value or an unknown name fails TryParse and falls back to Pendencia. TryParse
            // also accepts numeric text, so "3" becomes the enum value 3 even if no member has it.
            set => Icone = Enum.TryParse(value, ignoreCase: true, out LembreteIcone i) ? i : LembreteIcone.Pendencia;
        }

        public string Titulo { get; set; }
        public string Texto { get; set; }
    }

    public sealed class FormularioDados
    {
        /// <summary>
        /// A payload that omits Versao keeps 6, because the initializer runs before deserialization
        /// assigns properties.
        /// </summary>
        public int Versao { get; set; } = 6;
        public DateTime GeradoEm { get; set; }
        public Guid VisitaId { get; set; }
        public int Casal { get; set; }
        public string Congregacao { get; set; }
        public int Numero { get; set; }
        public string Periodo { get; set; }
        public DateTime Inicio { get; set; }
        public string Irmao { get; set; }
        public string Irma { get; set; }
        public string IrmaoAcompanhante { get; set; }
        public string IrmaAcompanhante { get; set; }
        public string Superintendente { get; set; }
        public bool Completo { get; set; }
        public string UltimaVisita { get; set; }
        /// <summary>
        /// Unlike the lists below, Orientacoes has no initializer and stays null when the JSON
        /// leaves it out.
        /// </summary>
        public FormularioOrientacoes Orientacoes { get; set; }

        /// <summary>
        /// These initializers give empty collections when a property is missing, but an explicit
        /// JSON null still replaces them with null, since no converter handles null here.
        /// </summary>
        public FormularioReunioes Reunioes { get; set; } = new();
        public List<FormularioCampo> Campo { get; set; } = new();
        public List<FormularioPastoreio> Pastoreios { get; set; } = new();
        public List<FormularioEstudo> Estudos { get; set; } = new();
        public List<FormularioRefeicao> Refeicoes { get; set; } = new();
        public List<FormularioPauta> Pauta { get; set; } = new();
        public List<FormularioRecomendacao> Recomendacoes { get; set; } = new();

        // Atividades apagadas depois de o formulário sair.
        public List<Guid> Removidos { get; set; } = new();
        /// <summary>
        /// Null when the incoming JSON has no value for it.
        /// </summary>
        public DateTime? PreenchidoEm { get; set; }
    }
}
