/*
 * Fills the S-21 PDF form template embedded in the assembly with one publisher's data for one
 * service year and saves the result to a file. The template bytes are read from the manifest
 * resource on first use and cached in a static field. Each call then loads a new processor, adds
 * the first page's widget fields to the AcroForm if it has none, fills the form data and applies
 * it before saving. The form data has to be fetched after the fields are added so that the fields
 * can be found by name. The file also declares three positional records that hold person, monthly
 * report and meeting attendance values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.Pdf;

namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// Preenche o formulário oficial <c>S-21_T</c> (Registro de Publicador) embutido no assembly. O
    /// modelo é lido uma única vez; cada cartão gerado instancia um <see cref="PdfDocumentProcessor"/>
    /// próprio.
    /// </summary>
    public static class S21Preenchedor
    {
        /// <summary>
        /// Must match the manifest name of the embedded resource, or LerModelo throws
        /// InvalidOperationException.
        /// </summary>
        private const string Modelo = "CircuitManager.Module.Cartoes.S-21_T.pdf";
        /// <summary>
        /// Monthly rows are numbered from here: the first month fills 901_20_CheckBox, the next one
        /// 901_21_CheckBox, and so on.
        /// </summary>
        private const int PrimeiraLinha = 20;

        /// <summary>
        /// Stays null until the first LerModelo call and then holds the template bytes for every
        /// later card.
        /// </summary>
        private static byte[]? modelo;

        /// <summary>Gera o cartão (S-21) do publicador no arquivo indicado.</summary>
        public static void Gerar(RegistroPublicador publicador, int anoServico, string arquivo)
        {
            using PdfDocumentProcessor processador = new();
            using System.IO.MemoryStream fonte = new(LerModelo());
            processador.LoadDocument(fonte, true);

            // Runs before GetFormData so that the form data returned next contains the widget
            // fields named in Preencher.
            RegistrarCampos(processador);

            PdfFormData formulario = processador.GetFormData();
            Preencher(formulario, publicador, anoServico);
            // Values reach the document only through ApplyFormData, so it has to come before
            // SaveDocument.
            processador.ApplyFormData(formulario);

            processador.SaveDocument(arquivo);
        }

        private static byte[] LerModelo()
        {
            if (modelo is not null)
            {
                return modelo;
            }

            using Stream fonte = typeof(S21Preenchedor).Assembly
                .GetManifestResourceStream(Modelo)
                ?? throw new InvalidOperationException(
                    "Modelo do S-21 não encontrado (" + Modelo + ").");
            using System.IO.MemoryStream memoria = new();
            fonte.CopyTo(memoria);
            // Stores the array in the cache and returns that same array.
            return modelo = memoria.ToArray();
        }

        /// <summary>
        /// Registra em <c>Document.AcroForm.Fields</c> os campos das anotações da primeira página,
        /// quando essa coleção ainda está vazia.
        /// </summary>
        internal static void RegistrarCampos(PdfDocumentProcessor processador)
        {
            IList<PdfInteractiveFormField> campos = processador.Document.AcroForm.Fields;
            // If the template already lists fields, nothing is added, which prevents duplicates.
            if (campos.Count > 0)
            {
                return;
            }

            // Only first-page widgets are used, and Distinct adds a field that owns several
            // widgets only once.
            foreach (PdfInteractiveFormField c in processador.Document.Pages[0].Annotations
                .OfType<PdfWidgetAnnotation>()
                .Select(a => a.InteractiveFormField)
                .Where(c => c is not null)
                .Distinct())
            {
                campos.Add(c);
            }
        }

        private static void Preencher(PdfFormData formulario, RegistroPublicador publicador,
            int anoServico)
        {
            // A null value is written as an empty string, which clears the field.
            void Texto(string campo, string? valor) => formulario[campo].Value = valor ?? string.Empty;
            // Off is the standard PDF off state, and Yes has to match the checkbox's on-state name
            // in the template.
            void Marca(string campo, bool marcado) => formulario[campo].Value = marcado ? "Yes" : "Off";
            // Formats 5 March 1990 as "05/03/1990", and a null date becomes null, which leaves the
            // field blank.
            static string? Data(DateTime? data) => data?.ToString("dd/MM/yyyy",
                CultureInfo.InvariantCulture);

            // Without a baptism date, boxes 6 and 7 both stay unchecked; otherwise Ungido picks
            // exactly one of them.
            bool publicou = publicador.Batismo is not null;
            TipoPioneiro situacao = publicador.SituacaoNoAno(anoServico);

            Texto("900_1_Text_SanSerif", publicador.Nome);
            Texto("900_2_Text_SanSerif", Data(publicador.Nascimento));
            Marca("900_3_CheckBox", publicador.Masculino);
            Marca("900_4_CheckBox", !publicador.Masculino);
            Texto("900_5_Text_SanSerif", Data(publicador.Batismo));
            Marca("900_6_CheckBox", publicou && !publicador.Ungido);
            Marca("900_7_CheckBox", publicou && publicador.Ungido);
            Marca("900_8_CheckBox", publicador.Anciao);
            Marca("900_9_CheckBox", publicador.Servo);
            // If the year's situation is any value other than these three, all three boxes stay
            // unchecked.
            Marca("900_10_CheckBox", situacao == TipoPioneiro.Regular);
            Marca("900_11_CheckBox", situacao == TipoPioneiro.Especial);
            Marca("900_12_CheckBox", situacao == TipoPioneiro.Missionario);
            Texto("900_13_Text_C_SanSerif", anoServico.ToString(CultureInfo.InvariantCulture));

            int total = 0;
            int linha = PrimeiraLinha;
            foreach (DateTime mes in AnoServico.Meses(anoServico))
            {
                // With no record for the month, the row shows an unchecked box and empty text
                // fields.
                RegistroMes? registro = publicador.Mes(mes);
                Marca($"901_{linha}_CheckBox", registro?.Participou ?? false);
                // A value of 3 studies writes "3", while zero or no record leaves the field blank.
                Texto($"902_{linha}_Text_C_SanSerif",
                    registro?.Estudos > 0 ? registro.Estudos.ToString(CultureInfo.InvariantCulture)
                        : null);
                Marca($"903_{linha}_CheckBox",
                    registro?.Pioneiro == TipoPioneiro.Auxiliar);
                // Hours are shown and added to the total only when a record exists and Pioneiro is
                // not Nenhum, so a 30-hour auxiliary month adds 30.
                bool horas = registro is { Pioneiro: not TipoPioneiro.Nenhum };
                Texto($"904_{linha}_S21_Value",
                    horas ? registro!.Horas.ToString(CultureInfo.InvariantCulture) : null);
                Texto($"905_{linha}_Text_SanSerif", registro?.Observacoes);
                if (horas)
                {
                    total += registro!.Horas;
                }
                linha++;
            }

            // Row 32 is the totals row, and a total of zero leaves it blank.
            Texto("904_32_S21_Value",
                total > 0 ? total.ToString(CultureInfo.InvariantCulture) : null);
            Texto("905_32_Text_SanSerif", null);
        }
    }

    /// <summary>
    /// Situacao is kept here as a raw int rather than as TipoPioneiro.
    /// </summary>
    public sealed record ServiceSecretaryPessoa(string Id, string Nome, int Situacao,
        bool Servo, bool Anciao, bool Ungido, bool Masculino, DateTime? Nascimento,
        DateTime? Batismo, bool Desativado);

    /// <summary>
    /// OutrasAtividades defaults to false, so callers may leave it out.
    /// </summary>
    public sealed record ServiceSecretaryRelatorio(string Pessoa, DateTime Mes, int? Situacao,
        int Horas, int Minutos, int Estudos, int Creditos, bool OutraCongregacao,
        string Observacoes, bool OutrasAtividades = false);

    public sealed record ServiceSecretaryReuniao(DateTime Dia, bool FimDeSemana, int Assistencia);
}
