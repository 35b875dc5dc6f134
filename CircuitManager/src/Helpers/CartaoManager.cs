/*
 * Loads S-21 style PDF publisher cards, or an imported record set, into a list of Publicador
 * objects. Each publisher holds up to two yearly cards and a list of monthly Relatorio entries,
 * and the list is turned into category counts and a flat tree for a DevExpress TreeList. ReadFiles
 * and CarregarImportacao fill Publicadores, and both then call Analisar, which classifies
 * publishers, recomputes averages and rebuilds Tree. Inicio and Fim are always stored as
 * first-of-month dates and bound the period calculations. AssociarCartao and DesassociarCartao
 * move cards between publishers and rely on the Removido and RemovidoSegundoCartao flags that the
 * merge in ReadFiles also sets.
 */
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.Pdf;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace CircuitManager.Helpers
{
    /// <summary>
    /// Holds the loaded publishers, the reporting period and any imported totals. The read, analyse
    /// and association methods all change Publicadores and its items in place rather than building
    /// new lists.
    /// </summary>
    public class CartaoManager
    {
        private DateTime fim;

        private DateTime inicio;

        public string Origem { get; set; }

        /// <summary>
        /// Flat node list in which each node names its parent through IdParent. Analisar clears and
        /// refills it on every call and then assigns it as the TreeList data source.
        /// </summary>
        public IList<TreeCartao> Tree { get; set; } = new List<TreeCartao>();

        public List<Publicador> Publicadores { get; set; } = new List<Publicador>();

        public List<TotalMensal> TotaisMensais { get; set; } = new List<TotalMensal>();

        public List<AssistenciaMensal> Assistencias { get; set; } = new List<AssistenciaMensal>();

        public string PastaCartoes { get; set; }

        public string ArquivoImportacao { get; set; }

        public string FonteImportacao { get; set; }

        /// <summary>
        /// The setter normalizes any date to the first day of its month, so report months, which
        /// are also first-of-month, compare cleanly against it. The change check runs against the
        /// raw value, so assigning 15 March while 1 March is stored still raises the notification.
        /// </summary>
        public DateTime Inicio
        {
            get
            {
                return inicio;
            }
            set
            {
                if (inicio != value)
                {
                    inicio = new DateTime(value.Year, value.Month, 1);
                    OnPropertyChanged("Inicio");
                }
            }
        }

        /// <summary>
        /// Uses the same first-of-month normalization as Inicio. A report month counts as inside
        /// the period when its date is &lt;= Fim, so the whole Fim month is included.
        /// </summary>
        public DateTime Fim
        {
            get
            {
                return fim;
            }
            set
            {
                if (fim != value)
                {
                    fim = new DateTime(value.Year, value.Month, 1);
                    OnPropertyChanged("Fim");
                }
            }
        }

        /// <summary>
        /// Counts both end months. With Inicio on 1 March and Fim on 1 August, GetMonthsBetween
        /// returns 5 and TotalMeses is 6.
        /// </summary>
        public int TotalMeses => GetMonthsBetween(Inicio, Fim) + 1;

        /// <summary>
        /// Presets a six-month window ending last month and lets the user change it. For example,
        /// called during July, it sets Inicio to 1 January and Fim to 1 June. Only OK applies the
        /// dialog values and raises the Months notification.
        /// </summary>
        public void ShowDataLastReport()
        {
            DateTime date;
            date = DateTime.Now.Date.AddMonths(-6);
            Inicio = new DateTime(date.Year, date.Month, 1);
            date = DateTime.Now.Date.AddMonths(-1);
            Fim = new DateTime(date.Year, date.Month, 1);
            DatasControl c = new DatasControl(Inicio, Fim);
            if (XtraDialog.Show(c, "Parâmetro de Datas", MessageBoxButtons.OK) == DialogResult.OK)
            {
                Inicio = c.Inicio;
                Fim = c.Fim;
                OnPropertyChanged("Months");
            }
        }

        /// <summary>
        /// Opens the date dialog only while Fim still holds DateTime.MinValue, that is before any
        /// period was chosen. The Months notification is raised whatever the dialog returns.
        /// </summary>
        public void ShowCurrentReport()
        {
            if (!(Fim != DateTime.MinValue))
            {
                DatasControl c = new DatasControl(Inicio, Fim);
                if (XtraDialog.Show(c, "Parâmetro de Datas", MessageBoxButtons.OK) == DialogResult.OK)
                {
                    Inicio = c.Inicio;
                    Fim = c.Fim;
                }
                OnPropertyChanged("Months");
            }
        }

        /// <summary>
        /// Returns the number of whole months between two dates in either order, because a reversed
        /// pair is swapped first.
        /// </summary>
        private int GetMonthsBetween(DateTime from, DateTime to)
        {
            if (from > to) return GetMonthsBetween(to, from);

            // Turns each date into a month index (year * 12 + month - 1) and subtracts, ignoring
            // the day.
            var monthDiff = Math.Abs((to.Year * 12) + (to.Month - 1) - (from.Year * 12 + (from.Month - 1)));

            // Drops one month when the day of month has not been reached. From 31 January to 1
            // March, monthDiff is 2, but 31 January plus 2 months is 31 March, which is later than
            // 1 March, so the result is 1.
            if (from.AddMonths(monthDiff) > to || to.Day < from.Day) return monthDiff - 1;

            return monthDiff;
        }

        /// <summary>
        /// True when any publisher has a card that exists and is flagged as not editable, such as a
        /// PDF found without form fields.
        /// </summary>
        public bool GetEditavel()
        {
            return Publicadores.Any(a => (a.PrimeiroCartao != null && !a.PrimeiroCartao.Editavel) || (a.SegundoCartao != null && !a.SegundoCartao.Editavel));
        }

        /// <summary>
        /// True when at least one of this publisher's cards is editable. Analisar uses it to limit
        /// automatic classification to publishers whose card data could be read.
        /// </summary>
        public bool GetEditavel(Publicador publicador)
        {
            return (publicador.PrimeiroCartao != null && publicador.PrimeiroCartao.Editavel) || (publicador.SegundoCartao != null && publicador.SegundoCartao.Editavel);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads the named form field's value as text and passes it to CartaoValores.Inteiro; an
        /// empty Value reaches it as null.
        /// </summary>
        private int GetInt(PdfFormData formData, string str)
        {
            return CartaoValores.Inteiro(formData[str].Value?.ToString());
        }

        private int GetInt(string value)
        {
            return CartaoValores.Inteiro(value);
        }

        /// <summary>
        /// Reads each publisher's first card file, fills identity fields and monthly reports, and
        /// merges cards that belong to the same person. It finally calls Analisar in automatic
        /// mode. One PdfDocumentProcessor is reused, loading each file in turn.
        /// </summary>
        public void ReadFiles(TreeList treeList)
        {
            using (PdfDocumentProcessor documentProcessor = new PdfDocumentProcessor())
            {
                foreach (Publicador publicador in Publicadores)
                {
                    CartaoPublicador cartaoPublicador = publicador.PrimeiroCartao;
                    try
                    {
                        documentProcessor.LoadDocument(cartaoPublicador.FileName);

                        string text = documentProcessor.GetPageText(1);
                        // Page text containing both markers selects the newer card layout, whose
                        // fields are read from page annotations. Any other file goes through the
                        // PDF form data with the older field names.
                        if (text.Contains("S-21-") && text.Contains("11/23"))
                        {
                            Dictionary<string, string> data = LerCartao2023(documentProcessor);

                            cartaoPublicador.Editavel = true;

                            string nome = data["900_1_Text_SanSerif"];
                            string dtn = data["900_2_Text_SanSerif"];

                            int ano = 0;
                            int.TryParse(data["900_13_Text_C_SanSerif"], out ano);
                            // A zero or unparsable year throws. The catch below shows the message
                            // and lets the user either skip this card or stop the whole read.
                            if (ano == 0) throw new Exception("O cartão está com o ano zerado!");

                            cartaoPublicador.Ano = ano;

                            publicador.Nome = nome;
                            // Two cards belong to the same person when name and birth date match
                            // exactly. The first publisher in the list holding that pair absorbs
                            // this card.
                            Publicador publicadorExistente = Publicadores.FirstOrDefault(a => a.Nome == nome && a.DataNascimento == dtn);
                            if (publicadorExistente != null)
                            {
                                // A person can hold only two cards, and the two must be for
                                // different service years; either violation throws into the
                                // per-card catch.
                                if (publicadorExistente.SegundoCartao != null)
                                    throw new Exception($"Parece que há duplicidade nos cartões do(a) publicador(a) {nome}. Por favor, verifique!");

                                if (publicadorExistente.PrimeiroCartao.Ano == ano)
                                    throw new Exception($"O ano do primeiro e segundo cartão do(a) publicador(a) {nome} precisam ser diferentes. Por favor, verifique!");

                                // Hides this card's own publisher entry. RemovidoSegundoCartao
                                // keeps it out of the Arquivo node in Analisar, which lists only
                                // removed entries without that flag.
                                publicador.Removido = true;
                                publicador.RemovidoSegundoCartao = true;

                                // The card with the larger year becomes PrimeiroCartao. For
                                // example, an existing 2023 card and a new 2024 card end up as
                                // PrimeiroCartao 2024 and SegundoCartao 2023.
                                if (publicadorExistente.PrimeiroCartao.Ano > cartaoPublicador.Ano)
                                    publicadorExistente.SegundoCartao = cartaoPublicador;
                                else
                                {
                                    publicadorExistente.SegundoCartao = publicadorExistente.PrimeiroCartao;
                                    publicadorExistente.PrimeiroCartao = cartaoPublicador;
                                }

                                // This card's reports go into the existing publisher's list, so
                                // one Relatorios list covers both service years.
                                GerarRelatorio(publicadorExistente, cartaoPublicador, data);
                            }
                            else GerarRelatorio(publicador, cartaoPublicador, data);

                            // A merged card's reports are with the existing publisher; its flags
                            // are his too when it became his first (later) card.
                            Publicador comRelatorios = publicadorExistente ?? publicador;
                            Publicador titular = comRelatorios.PrimeiroCartao == cartaoPublicador ? comRelatorios : publicador;

                            titular.DataNascimento = dtn;
                            titular.DataBatismo = data["900_5_Text_SanSerif"];
                            titular.Masculino = data["900_3_CheckBox"] == "Yes";
                            titular.Ungido = data["900_7_CheckBox"] == "Yes";
                            titular.Anciao = data["900_8_CheckBox"] == "Yes";
                            titular.Servo = data["900_9_CheckBox"] == "Yes";
                            titular.Pioneiro = data["900_10_CheckBox"] == "Yes";
                            titular.PioneiroEspecial = data["900_11_CheckBox"] == "Yes";
                            titular.Missionario = data["900_12_CheckBox"] == "Yes";
                            // ServiuAuxiliar is recomputed over the merged report list, but only
                            // for months between Inicio and Fim.
                            comRelatorios.ServiuAuxiliar = comRelatorios.Relatorios.Any(a => a.PioneiroAuxiliar && a.Mes >= Inicio && a.Mes <= Fim);

                            // LastOrDefault takes the last entry in list order, not the latest
                            // month. With no reports, the lifted comparison null > 0 yields false.
                            comRelatorios.DirigeEstudo = comRelatorios.Relatorios.LastOrDefault()?.Estudos > 0;
                        }
                        else
                        {
                            PdfFormData formData = documentProcessor.GetFormData();
                            // A PDF without form fields cannot be read. The card is marked not
                            // editable, the file name is used as the publisher name, and the loop
                            // moves on without reports.
                            if (formData.GetFieldNames().Count() <= 0)
                            {
                                cartaoPublicador.Editavel = false;
                                publicador.Nome = Path.GetFileNameWithoutExtension(cartaoPublicador.FileName);
                                continue;
                            }

                            cartaoPublicador.Editavel = true;
                            string nome = formData["900_1_Text"].Value.ToString();
                            string dtn = formData["900_2_Text"].Value.ToString();

                            int ano = 0;
                            int.TryParse(formData["900_11_Year_C"].Value.ToString(), out ano);
                            if (ano == 0) throw new Exception("O cartão está com o ano zerado!");

                            cartaoPublicador.Ano = ano;

                            Publicador publicadorExistente = Publicadores.FirstOrDefault(a => a.Nome == nome && a.DataNascimento == dtn);
                            if (publicadorExistente != null)
                            {
                                if (publicadorExistente.SegundoCartao != null)
                                    throw new Exception($"Parece que há duplicidade nos cartões do(a) publicador(a) {nome}. Por favor, verifique!");

                                if (publicadorExistente.PrimeiroCartao.Ano == ano)
                                    throw new Exception($"O ano do primeiro e segundo cartão do(a) publicador(a) {nome} precisam ser diferentes. Por favor, verifique!");

                                publicador.Removido = true;
                                publicador.RemovidoSegundoCartao = true;

                                if (publicadorExistente.PrimeiroCartao.Ano > cartaoPublicador.Ano)
                                    publicadorExistente.SegundoCartao = cartaoPublicador;
                                else
                                {
                                    publicadorExistente.SegundoCartao = publicadorExistente.PrimeiroCartao;
                                    publicadorExistente.PrimeiroCartao = cartaoPublicador;
                                }

                                GerarRelatorio(publicadorExistente, cartaoPublicador, formData);
                            }
                            else GerarRelatorio(publicador, cartaoPublicador, formData);

                            Publicador comRelatorios = publicadorExistente ?? publicador;
                            Publicador titular = comRelatorios.PrimeiroCartao == cartaoPublicador ? comRelatorios : publicador;

                            // In this layout the name is assigned after the duplicate lookup, and
                            // the birth date is re-read from the form rather than taken from dtn.
                            publicador.Nome = nome;
                            titular.DataNascimento = formData["900_2_Text"].Value.ToString();
                            titular.DataBatismo = formData["900_3_Text"].Value.ToString();
                            titular.Masculino = formData["900_4_CheckBox"].Value.ToString() == "Yes";
                            titular.Ungido = formData["900_7_CheckBox"].Value.ToString() == "Yes";
                            titular.Anciao = formData["900_8_CheckBox"].Value.ToString() == "Yes";
                            titular.Servo = formData["900_9_CheckBox"].Value.ToString() == "Yes";
                            titular.Pioneiro = formData["900_10_CheckBox"].Value.ToString() == "Yes";
                            comRelatorios.ServiuAuxiliar = comRelatorios.Relatorios.Any(a => a.PioneiroAuxiliar && a.Mes >= Inicio && a.Mes <= Fim);
                            comRelatorios.DirigeEstudo = comRelatorios.Relatorios.LastOrDefault()?.Estudos > 0;
                        }
                    }
                    catch (Exception e)
                    {
                        // OK continues with the next publisher. Cancel returns at once, leaving
                        // earlier publishers already updated and skipping Analisar, so the tree is
                        // not rebuilt.
                        if (XtraMessageBox.Show($"Ocorreu um erro ao ler o arquivo '{Path.GetFileNameWithoutExtension(cartaoPublicador.FileName)}'\r\n {e.Message}\r\nDeseja continuar?", "Erro ao ler o cartão", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
                            return;
                    }
                }
            }

            // Automatic mode recomputes Ativo, Irregular, Inativo and DirigeEstudo from the
            // reports just read.
            Analisar(treeList, false);
        }

        /// <summary>
        /// Builds a field-name-to-value map from the first page's annotations. Annotations are
        /// found by reflection, because only some annotation types expose InteractiveFormField, and
        /// are read through dynamic. Check boxes contribute their State and text fields their Text.
        /// A repeated field name keeps the last value read. Looking up a name absent from the map
        /// throws KeyNotFoundException, which ReadFiles catches per card.
        /// </summary>
        private Dictionary<string, string> LerCartao2023(PdfDocumentProcessor documentProcessor)
        {
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            string nomeCampo = "";
            string valorCampo = "";

            var annotations = documentProcessor.Document.Pages[0].Annotations
                .Where(w => w.GetType().GetProperty("InteractiveFormField") != null);

            foreach (dynamic annotation in annotations)
            {
                PdfFormFieldType tipo = 0;
                if (annotation.InteractiveFormField != null)
                {
                    tipo = annotation.InteractiveFormField.Type;
                    nomeCampo = annotation.InteractiveFormField.Name;

                    switch (tipo)
                    {
                        case PdfFormFieldType.CheckBox:
                            var radioButton = ((dynamic)annotation.InteractiveFormField);
                            valorCampo = radioButton.State;
                            break;

                        case PdfFormFieldType.Text:
                            var text = ((dynamic)annotation.InteractiveFormField);
                            valorCampo = text.Text;
                            break;
                    }

                    retorno[nomeCampo] = valorCampo;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Sums and averages hours over the most recent TotalMeses reports dated up to Fim. Reports
        /// are picked by count, not by date range: with a six-month period from March to August and
        /// no May report, an earlier report such as February's is taken instead. The average
        /// divides by the number of reports taken. With no report up to Fim, both values keep what
        /// they held before.
        /// </summary>
        private void CalcularMedias(Publicador publicador)
        {
            int meses = TotalMeses;
            int totalHoras = 0;

            foreach (Relatorio relatorio in publicador.Relatorios)
            {
                if (relatorio.Mes <= Fim)
                {
                    totalHoras += relatorio.Horas;
                }
            }

            if (publicador.Relatorios.Where(w => w.Mes <= Fim).Count() > 0)
            {
                publicador.TotalHoras = publicador.Relatorios.Where(w => w.Mes <= Fim).OrderByDescending(o => o.Mes).Take(meses).Sum(s => s.Horas);
                publicador.MediaHoras = publicador.Relatorios.Where(w => w.Mes <= Fim).OrderByDescending(o => o.Mes).Take(meses).Average(s => s.Horas);
            }
        }

        /// <summary>
        /// Fills twelve months from the newer layout, whose per-month fields are numbered 20 to 31.
        /// The service year starts in September of Ano - 1; for Ano 2024, x = 20 maps to September
        /// 2023 and x = 31 to August 2024. GetRelatorio reuses an existing report for a month, so
        /// its values are overwritten in place.
        /// </summary>
        private void GerarRelatorio(Publicador publicador, CartaoPublicador cartao, Dictionary<string, string> formData)
        {
            DateTime anoServico = new DateTime(cartao.Ano - 1, 8, 1);

            for (int x = 20; x <= 31; x++)
            {
                Relatorio relatorio = GetRelatorio(publicador, anoServico.AddMonths(x - 19));

                relatorio.Estudos = GetInt(formData[$"902_{x}_Text_C_SanSerif"]);
                relatorio.PioneiroAuxiliar = formData[$"903_{x}_CheckBox"] == "Yes";
                relatorio.Horas = GetInt(formData[$"904_{x}_S21_Value"]);
                // Evaluates as ((box present and not Off) or Horas > 0). A month therefore counts
                // as participated when its box is ticked or any hours were reported.
                relatorio.Participou = formData[$"901_{x}_CheckBox"] != null && formData[$"901_{x}_CheckBox"] != "Off" || relatorio.Horas > 0 ? true : false;
                relatorio.Observacoes = formData[$"905_{x}_Text_SanSerif"];
            }

            // Irregular is only ever set to true here, checked over all of the publisher's
            // reports, including the other card's. An earlier true value is not cleared.
            if (!publicador.Relatorios.Any(a => a.Participou))
            {
                publicador.Irregular = true;
            }
        }

        /// <summary>
        /// Reads the older layout, with fields numbered 1 to 12 and the same service-year mapping,
        /// so x = 1 is September of Ano - 1. There is no participation box, so Participou depends
        /// only on Horas &gt; 0. The auxiliary pioneer mark is inferred from the observation text.
        /// </summary>
        private void GerarRelatorio(Publicador publicador, CartaoPublicador cartao, PdfFormData formData)
        {
            DateTime anoServico = new DateTime(cartao.Ano - 1, 8, 1);

            for (int x = 1; x <= 12; x++)
            {
                Relatorio relatorio = GetRelatorio(publicador, anoServico.AddMonths(x));

                relatorio.Horas = GetInt(formData, $"903_{x}_S21_Value");
                relatorio.Estudos = GetInt(formData, $"905_{x}_S21_Value");
                relatorio.Observacoes = formData[$"906_{x}_Text_Scroll"].Value.ToString();

                // ServiuAuxiliar is only raised here, never reset, and this check ignores the
                // Inicio to Fim period.
                if (ServiuComoPioneiroAuxiliar(relatorio))
                {
                    publicador.ServiuAuxiliar = true;
                }

                relatorio.Participou = relatorio.Horas > 0;
            }

            // Irregular is assigned both ways here, over every report the publisher holds.
            publicador.Irregular = !publicador.Relatorios.Any(a => a.Participou);
        }

        /// <summary>
        /// Copies hours, studies, observations and the auxiliary flag from another publisher's
        /// reports into the target's, for the twelve months of the card's service year. Participou
        /// is not copied. Each month must be present in relatorios, since FirstOrDefault yields
        /// null for a missing one and the reads that follow would throw.
        /// </summary>
        private void AssociarRelatorio(Publicador publicador, IList<Relatorio> relatorios, CartaoPublicador cartao)
        {
            DateTime anoServico = new DateTime(cartao.Ano - 1, 8, 1);

            for (int i = 1; i <= 12; i++)
            {
                Relatorio relatorio = GetRelatorio(publicador, anoServico.AddMonths(i));
                Relatorio relatorioPaiTemp = relatorios.FirstOrDefault(f => f.Mes.Equals(anoServico.AddMonths(i)));

                relatorio.Horas = relatorioPaiTemp.Horas;
                relatorio.Estudos = relatorioPaiTemp.Estudos;
                relatorio.Observacoes = relatorioPaiTemp.Observacoes;
                relatorio.PioneiroAuxiliar = relatorioPaiTemp.PioneiroAuxiliar;
            }
        }

        /// <summary>
        /// Finds or creates a report by exact Mes equality. The card readers pass first-of-month
        /// dates, so each month gets a single entry. New entries are appended, so list order is
        /// creation order, which the LastOrDefault calls elsewhere read.
        /// </summary>
        private Relatorio GetRelatorio(Publicador publicador, DateTime mes)
        {
            Relatorio relatorio = publicador.Relatorios.FirstOrDefault(f => f.Mes.Equals(mes));
            if (relatorio != null) return relatorio;

            relatorio = new Relatorio();
            relatorio.Mes = mes;
            publicador.Relatorios.Add(relatorio);

            return relatorio;
        }

        /// <summary>
        /// Splits observations on single spaces and looks for an exact, case-sensitive token from a
        /// fixed set. Tokens such as "PA," or "AUX." do not match, because punctuation stays
        /// attached and case must agree. A match also sets the report's PioneiroAuxiliar flag.
        /// </summary>
        private bool ServiuComoPioneiroAuxiliar(Relatorio relatorio)
        {
            if (string.IsNullOrEmpty(relatorio.Observacoes))
            {
                return false;
            }

            var frases = relatorio.Observacoes.Split(" ");
            if (frases.Any(w => w == "P.A") ||
                frases.Any(w => w == "PA") ||
                frases.Any(w => w == "Auxiliar") ||
                frases.Any(w => w == "auxiliar") ||
                frases.Any(w => w == "pa") ||
                frases.Any(w => w == "Aux."))
            {
                relatorio.PioneiroAuxiliar = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the category list, rebuilds Tree and binds it to the given TreeList. With manual
        /// true, it uses the stored Ativo, Inativo, Irregular and DirigeEstudo flags. With false,
        /// it recomputes them, but only for non-removed publishers with an editable card, so
        /// unreadable cards drop out of those four categories. All other categories read the stored
        /// flags of every non-removed publisher.
        /// </summary>
        public List<Etiqueta> Analisar(TreeList treeList1, bool manual = true)
        {
            IEnumerable<Publicador> ativos = null;
            IEnumerable<Publicador> potenciais = null;
            IEnumerable<Publicador> inativos = null;
            IEnumerable<Publicador> irregulares = null;
            IEnumerable<Publicador> dirigemEstudos = null;
            IEnumerable<Publicador> auxiliares = null;
            IEnumerable<Publicador> anciaos = null;
            IEnumerable<Publicador> servos = null;
            IEnumerable<Publicador> pioneiros = null;
            IEnumerable<Publicador> pioneirosEspeciais = null;
            IEnumerable<Publicador> novosPublicadores = null;
            IEnumerable<Publicador> novosBatizados = null;
            IEnumerable<Publicador> ebcc = null;
            IEnumerable<Publicador> eer = null;

            if (manual)
            {
                ativos = Publicadores.Where(w => !w.Removido && w.Ativo);
                inativos = Publicadores.Where(w => !w.Removido && w.Inativo);
                irregulares = Publicadores.Where(w => !w.Removido && w.Irregular);
                dirigemEstudos = Publicadores.Where(w => !w.Removido && w.DirigeEstudo);
            }
            else
            {
                List<Publicador> publicadores = Publicadores.Where(w => GetEditavel(w) && !w.Removido).ToList();

                // SituacaoPublicador.Classificar receives all reports and Fim, and returns the
                // three status flags together.
                foreach (Publicador publicador in publicadores)
                {
                    (publicador.Ativo, publicador.Irregular, publicador.Inativo) = SituacaoPublicador.Classificar(publicador.Relatorios, Fim);

                    // Here DirigeEstudo uses the latest month inside Inicio to Fim, sorted
                    // explicitly by Mes.
                    publicador.DirigeEstudo = publicador.Relatorios
                                                        .Where(a => a.Mes >= Inicio && a.Mes <= Fim)
                                                        .OrderBy(a => a.Mes)
                                                        .LastOrDefault()?.Estudos > 0;
                }

                ativos = publicadores.Where(w => w.Ativo);
                inativos = publicadores.Where(w => w.Inativo);
                irregulares = publicadores.Where(w => w.Irregular);
                dirigemEstudos = publicadores.Where(w => w.DirigeEstudo);
            }

            auxiliares = Publicadores.Where(w => !w.Removido && w.ServiuAuxiliar);
            anciaos = Publicadores.Where(w => !w.Removido && w.Anciao);
            servos = Publicadores.Where(w => !w.Removido && w.Servo);
            pioneiros = Publicadores.Where(w => !w.Removido && w.Pioneiro);
            pioneirosEspeciais = Publicadores.Where(w => !w.Removido && w.PioneiroEspecial);
            potenciais = Publicadores.Where(w => !w.Removido && w.Potencial);
            novosPublicadores = Publicadores.Where(w => !w.Removido && w.NovoPublicador);
            novosBatizados = Publicadores.Where(w => !w.Removido && w.NovoBatizado);
            ebcc = Publicadores.Where(w => !w.Removido && w.FormadoEBCC);
            eer = Publicadores.Where(w => !w.Removido && w.FormadoEER);

            // The Where queries above are deferred. Count and ToList run while this list is built,
            // so each Etiqueta holds a snapshot of the flags at this moment.
            List<Etiqueta> etiquetas = new List<Etiqueta>
            {
                new Etiqueta
                {
                    Descricao = "Ativos",
                    Total = ativos.Count(),
                    Publicadores = ativos.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Irregulares",
                    Total = irregulares.Count(),
                    Publicadores = irregulares.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Inativos",
                    Total = inativos.Count(),
                    Publicadores = inativos.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Quantos dirigem estudos",
                    Total = dirigemEstudos.Count(),
                    Publicadores = dirigemEstudos.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Dirigem estudos (Pub/Aux)",
                    Total = dirigemEstudos.Count(w => w.DirigeEstudoPubAux),
                    Publicadores = dirigemEstudos.Where(w => w.DirigeEstudoPubAux).ToList()
                },
                new Etiqueta
                {
                    Descricao = "Dirigem estudos (Reg)",
                    Total = dirigemEstudos.Count(w => w.DirigeEstudoRegular),
                    Publicadores = dirigemEstudos.Where(w => w.DirigeEstudoRegular).ToList()
                },
                new Etiqueta
                {
                    Descricao = "Total de anciãos",
                    Total = anciaos.Count(),
                    Publicadores = anciaos.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Total de servos",
                    Total = servos.Count(),
                    Publicadores = servos.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Total de pioneiros regulares",
                    Total = pioneiros.Count(),
                    Publicadores = pioneiros.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Total de pioneiros especiais",
                    Total = pioneirosEspeciais.Count(),
                    Publicadores = pioneirosEspeciais.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Serviram como pioneiros auxiliares",
                    Total = auxiliares.Count(),
                    Publicadores = auxiliares.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Com Potencial",
                    Total = potenciais.Count(),
                    Publicadores = potenciais.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Novos publicadores",
                    Total = novosPublicadores.Count(),
                    Publicadores = novosPublicadores.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Novos batizados",
                    Total = novosBatizados.Count(),
                    Publicadores = novosBatizados.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Formados na EBCC",
                    Total = ebcc.Count(),
                    Publicadores = ebcc.ToList()
                },
                new Etiqueta
                {
                    Descricao = "Formados na EER",
                    Total = eer.Count(),
                    Publicadores = eer.ToList()
                }
            };

            // Tree is rebuilt from scratch on every call. Node Ids are fresh GUIDs each time, so
            // nodes from an earlier call cannot be matched by Id.
            Tree.Clear();

            // Lists removed publishers except those hidden because their card was merged into
            // someone else as a second card. The single & evaluates both operands, with the same
            // result as && here.
            IOrderedEnumerable<Publicador> publicadoresRemovidos = Publicadores.Where(w => w.Removido & !w.RemovidoSegundoCartao).OrderBy(o => o.Nome);
            Tree.Add(new TreeCartao() { Id = "Lixeira", IdParent = "", Name = $"Arquivo ({publicadoresRemovidos.Count()})", ImageIndex = 5 });
            foreach (Publicador publicador in publicadoresRemovidos)
            {
                TreeCartao node = new TreeCartao();
                node.Id = Guid.NewGuid().ToString();
                node.IdParent = "Lixeira";
                node.Name = publicador.Nome;
                node.DataObject = publicador;
                node.ImageIndex = publicador.Masculino ? 2 : 3;
                TreeCartao no = node;
                Tree.Add(no);
            }

            Tree.Add(new TreeCartao() { Id = "Todos", IdParent = "", Name = $"Todos ({Publicadores.Where(w => !w.Removido).Count()})", ImageIndex = 0 });

            foreach (Publicador publicador in Publicadores.Where(w => !w.Removido).OrderBy(o => o.Nome))
            {
                // Averages are refreshed here, only for publishers that are not removed and only
                // when Analisar runs.
                CalcularMedias(publicador);
                TreeCartao node = new TreeCartao();
                node.Id = Guid.NewGuid().ToString();
                node.IdParent = "Todos";
                node.Name = publicador.Nome;
                node.DataObject = publicador;
                node.ImageIndex = publicador.Masculino ? 2 : 3;
                TreeCartao no = node;

                // The second card becomes a child node, linked only through IdParent = no.Id, and
                // is added to Tree ahead of its parent.
                if (publicador.SegundoCartao != null)
                {
                    TreeCartao node1 = new TreeCartao();
                    node1.Id = Guid.NewGuid().ToString();
                    node1.IdParent = no.Id;
                    node1.Name = "Segundo Cartão";
                    node1.DataObject = publicador.SegundoCartao;
                    node1.ImageIndex = 4;
                    TreeCartao node2 = node1;
                    Tree.Add(node2);
                }

                Tree.Add(no);
            }

            foreach (Etiqueta etiqueta in etiquetas)
            {
                Tree.Add(new TreeCartao() { Id = etiqueta.Descricao, IdParent = "", Name = $"{etiqueta.Descricao} ({etiqueta.Total})", ImageIndex = 1 });

                foreach (Publicador publicador in etiqueta.Publicadores.OrderBy(o => o.Nome))
                {
                    TreeCartao node = new TreeCartao();
                    node.Id = Guid.NewGuid().ToString();
                    node.IdParent = etiqueta.Descricao;
                    node.Name = publicador.Nome;
                    node.DataObject = publicador;
                    node.ImageIndex = publicador.Masculino ? 2 : 3;
                    TreeCartao no = node;

                    if (publicador.SegundoCartao != null)
                    {
                        TreeCartao node1 = new TreeCartao();
                        node1.Id = Guid.NewGuid().ToString();
                        node1.IdParent = no.Id;
                        node1.Name = "Segundo Cartão";
                        node1.DataObject = publicador.SegundoCartao;
                        node1.ImageIndex = 4;
                        TreeCartao node2 = node1;
                        Tree.Add(node2);
                    }

                    Tree.Add(no);
                }
            }

            treeList1.DataSource = Tree;
            treeList1.RefreshDataSource();

            if (treeList1.Columns[1] != null) { treeList1.Columns[1].Visible = false; }
            if (treeList1.Columns[2] != null) { treeList1.Columns[2].Visible = false; }

            treeList1.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Single;

            return etiquetas;
        }

        /// <summary>
        /// Merges publicador's first card into publicadorTarget by hand, mirroring the automatic
        /// merge in ReadFiles. The source is hidden with both Removido flags. An editable card is
        /// placed by year so the newer card is PrimeiroCartao, then its reports are copied and the
        /// target's averages recomputed. A non-editable card becomes SegundoCartao directly,
        /// replacing any second card the target had, with no year check.
        /// </summary>
        public void AssociarCartao(Publicador publicador, Publicador publicadorTarget)
        {
            publicador.Removido = true;
            publicador.RemovidoSegundoCartao = true;

            if (publicador.PrimeiroCartao.Editavel)
            {
                // Equal years throw, and by then both Removido flags above have already been set
                // on the source.
                if (publicadorTarget.PrimeiroCartao.Ano == publicador.PrimeiroCartao.Ano)
                    throw new Exception("O ano do primeiro e segundo cartão do(a) publicador(a) precisam ser diferentes. Por favor, verifique!");

                if (publicadorTarget.PrimeiroCartao.Ano > publicador.PrimeiroCartao.Ano)
                    publicadorTarget.SegundoCartao = publicador.PrimeiroCartao;
                else
                {
                    // The source card is newer here, so the target's own first card moves to
                    // SegundoCartao and the source card becomes PrimeiroCartao.
                    publicadorTarget.SegundoCartao = publicadorTarget.PrimeiroCartao;
                    publicadorTarget.PrimeiroCartao = publicador.PrimeiroCartao;
                }

                if (publicador.PrimeiroCartao.Editavel)
                {
                    AssociarRelatorio(publicadorTarget, publicador.Relatorios, publicador.PrimeiroCartao);
                }

                CalcularMedias(publicadorTarget);
            }
            else
            {
                publicadorTarget.SegundoCartao = publicador.PrimeiroCartao;
            }
        }

        /// <summary>
        /// Detaches cartao, the publisher's SegundoCartao, and restores the entry hidden by the
        /// merge. If the merged card was older, that hidden entry still has cartao as
        /// PrimeiroCartao and is found by file name. If it was newer, the holder's PrimeiroCartao
        /// is the merged card. The hidden entry is then found as the other publisher sharing that
        /// card, and the holder gets cartao back. Both entries are unhidden, their reports cleared
        /// and re-read from their first cards.
        /// </summary>
        public void DesassociarCartao(CartaoPublicador cartao, Publicador publicador)
        {
            publicador.SegundoCartao = null;
            Publicador publicadorReassociar = Publicadores.FirstOrDefault(f => f.PrimeiroCartao.FileName == cartao.FileName);
            if (publicadorReassociar == null)
            {
                publicadorReassociar = Publicadores.FirstOrDefault(f => f != publicador && f.PrimeiroCartao == publicador.PrimeiroCartao);
                publicador.PrimeiroCartao = cartao;
            }
            publicadorReassociar.Removido = false;
            publicadorReassociar.RemovidoSegundoCartao = false;
            publicador.Relatorios.Clear();
            publicadorReassociar.Relatorios.Clear();

            // ReadSimpleFile reads only through the form-data path, with the older field names.
            ReadSimpleFile(publicador, publicador.PrimeiroCartao);
            ReadSimpleFile(publicadorReassociar, publicadorReassociar.PrimeiroCartao);
        }

        /// <summary>
        /// Yields one first-of-month date per period month, starting at Inicio; for example, March
        /// with TotalMeses 6 gives March to August. The list is built anew on each access, and
        /// JsonIgnore keeps it out of System.Text.Json output.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<DateTime> MesesDoPeriodo => Enumerable.Range(0, TotalMeses)
                                                                   .Select(i => Inicio.AddMonths(i))
                                                                   .ToList();

        /// <summary>
        /// Returns null when there are no imported monthly totals, no attendance records and
        /// TotalizacaoCartoes.Somar produced no entries. Otherwise it bundles all three with the
        /// period months.
        /// </summary>
        public LancamentosImportados LancamentosDoPeriodo()
        {
            var totaisServico = TotalizacaoCartoes.Somar(Publicadores, MesesDoPeriodo);

            return TotaisMensais.Count != 0 || Assistencias.Count != 0 || totaisServico.Count != 0
                ? new LancamentosImportados(MesesDoPeriodo, TotaisMensais, Assistencias, totaisServico)
                : null;
        }

        /// <summary>
        /// Hands the earlier publisher list and the current one to MarcacoesPublicador.Copiar, then
        /// reruns automatic analysis so the categories and tree are rebuilt.
        /// </summary>
        public void RestaurarMarcacoes(IEnumerable<Publicador> anteriores, TreeList treeList)
        {
            MarcacoesPublicador.Copiar(anteriores, Publicadores);
            Analisar(treeList, manual: false);
        }

        /// <summary>
        /// Clears only the imported origin, totals and attendance; Publicadores and the card files
        /// are left unchanged.
        /// </summary>
        public void LimparImportacao()
        {
            Origem = null;
            TotaisMensais.Clear();
            Assistencias.Clear();
        }

        /// <summary>
        /// Replaces all publishers with those in importacao. One card PDF per service year is
        /// generated for each record, and monthly reports are filled from the record rather than
        /// read back from the PDFs. The imported totals and attendance are kept, and automatic
        /// analysis rebuilds the tree.
        /// </summary>
        public void CarregarImportacao(ImportacaoCartoes importacao, string pasta, TreeList treeList)
        {
            Publicadores.Clear();
            Directory.CreateDirectory(pasta);

            foreach (string arquivo in Directory.GetFiles(pasta, "*.pdf"))
            {
                // Deletes every .pdf in the folder, not only files created here before. With the
                // folder emptied, names chosen by NomeDisponivel cannot clash with leftover files.
                File.Delete(arquivo);
            }

            // Holds the service years of Fim and Inicio, Fim first, with duplicates dropped. When
            // both fall in one service year there is a single card. Otherwise anos[0] is Fim's
            // year and becomes PrimeiroCartao, matching the newer-first order ReadFiles uses.
            List<int> anos = new[] { AnoServico.De(Fim), AnoServico.De(Inicio) }.Distinct().ToList();
            HashSet<string> nomesUsados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (RegistroPublicador registro in importacao.Publicadores)
            {
                // Pioneer status comes from the service year of Fim only.
                TipoPioneiro situacao = registro.SituacaoNoAno(anos[0]);

                // Dates are written as dd/MM/yyyy, or as empty text when missing. NovoBatizado and
                // NovoPublicador test a half-open range from Inicio to the day after the Fim
                // month. With Fim on 1 August the upper bound is 1 September, so any August date
                // counts. A missing Batismo compares false.
                Publicador publicador = new Publicador
                {
                    Nome = registro.Nome,
                    DataNascimento = registro.Nascimento?.ToString("dd/MM/yyyy") ?? string.Empty,
                    DataBatismo = registro.Batismo?.ToString("dd/MM/yyyy") ?? string.Empty,
                    Masculino = registro.Masculino,
                    Ungido = registro.Ungido,
                    Anciao = registro.Anciao,
                    Servo = registro.Servo,
                    Pioneiro = situacao == TipoPioneiro.Regular,
                    PioneiroEspecial = situacao == TipoPioneiro.Especial,
                    Missionario = situacao == TipoPioneiro.Missionario,
                    NovoBatizado = registro.Batismo >= Inicio && registro.Batismo < Fim.AddMonths(1),
                    NovoPublicador = registro.PrimeiroMes >= Inicio && registro.PrimeiroMes < Fim.AddMonths(1)
                };

                List<CartaoPublicador> cartoes = new List<CartaoPublicador>();

                foreach (int ano in anos)
                {
                    // Each card file is named after the record and year, made unique within this
                    // import, then written by S21Preenchedor.Gerar.
                    string arquivo = NomeDisponivel(pasta, $"{registro.Nome} {ano}", nomesUsados);
                    S21Preenchedor.Gerar(registro, ano, arquivo);

                    cartoes.Add(new CartaoPublicador
                    {
                        Ano = ano,
                        FileName = arquivo,
                        Editavel = true
                    });
                }

                publicador.PrimeiroCartao = cartoes[0];
                publicador.SegundoCartao = cartoes.Count > 1 ? cartoes[1] : null;

                // Years are visited in ascending order, so the older year's months are added to
                // Relatorios first. The LastOrDefault below takes the last such entry dated up to
                // Fim.
                foreach (DateTime mes in anos.OrderBy(a => a).SelectMany(AnoServico.Meses))
                {
                    RegistroMes registroMes = registro.Mes(mes);
                    Relatorio relatorio = GetRelatorio(publicador, mes);

                    // A month absent from the record still gets a report, with zero hours and
                    // studies, no participation and a null category.
                    relatorio.Participou = registroMes?.Participou ?? false;
                    relatorio.Horas = registroMes?.Horas ?? 0;
                    relatorio.Estudos = registroMes?.Estudos ?? 0;
                    relatorio.Observacoes = registroMes?.Observacoes;
                    relatorio.PioneiroAuxiliar = registroMes?.Pioneiro == TipoPioneiro.Auxiliar;
                    relatorio.Categoria = registroMes?.Pioneiro;
                }

                publicador.ServiuAuxiliar = publicador.Relatorios.Any(a => a.PioneiroAuxiliar && a.Mes >= Inicio && a.Mes <= Fim);
                publicador.DirigeEstudo = publicador.Relatorios.LastOrDefault(a => a.Mes <= Fim)?.Estudos > 0;

                Publicadores.Add(publicador);
            }

            Origem = importacao.Origem;
            TotaisMensais = importacao.Totais.ToList();
            Assistencias = importacao.Assistencia.ToList();

            Analisar(treeList, manual: false);
        }

        /// <summary>
        /// Returns the first normalized name not yet in usados, compared case-insensitively, adding
        /// it as it goes. A second "Nome 2024" becomes "Nome 2024 (2)" and a third "Nome 2024 (3)".
        /// The suffixed form is not normalized again.
        /// </summary>
        private static string NomeDisponivel(string pasta, string nome, HashSet<string> usados)
        {
            string baseNome = Util.NormalizeFilename(nome);
            string arquivo = baseNome;
            int sufixo = 2;

            while (!usados.Add(arquivo))
            {
                arquivo = $"{baseNome} ({sufixo})";
                sufixo++;
            }

            return Path.Combine(pasta, arquivo + ".pdf");
        }

        /// <summary>
        /// Re-reads one card through form data only. A file without fields is marked not editable,
        /// and its name replaces the publisher name. Otherwise the year is parsed, left at 0 if
        /// unparsable and without the zero check that ReadFiles applies, and GerarRelatorio refills
        /// the twelve months.
        /// </summary>
        private void ReadSimpleFile(Publicador publicador, CartaoPublicador cartao)
        {
            using (PdfDocumentProcessor documentProcessor = new PdfDocumentProcessor())
            {
                documentProcessor.LoadDocument(cartao.FileName);

                PdfFormData formData = documentProcessor.GetFormData();
                if (formData.GetFieldNames().Count() <= 0)
                {
                    cartao.Editavel = false;
                    publicador.Nome = Path.GetFileNameWithoutExtension(cartao.FileName);
                    return;
                }

                cartao.Editavel = true;

                int ano = 0;
                int.TryParse(formData["900_11_Year_C"].Value.ToString(), out ano);
                cartao.Ano = ano;

                GerarRelatorio(publicador, cartao, formData);
            }
        }
    }
}
