/*
 * Gathers helpers used across the module: file-size and name formatting, age text, spelling a
 * money amount in Portuguese words, file-lock checks and, above all, the folder layout under the
 * user's roaming application-data folder. Most Diretorio* helpers combine AppData() with a circuit
 * description passed through NormalizeFilename and with fixed or caller-given subfolders. When the
 * folder is missing they create it through CreateDirectorySafe, so callers receive a path they can
 * write into. EscreverExtenso splits the amount into three-digit groups, hands each group to
 * Escrever_Valor_Extenso, and adds scale and currency words between them.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.RAP;
using DevExpress.ExpressApp;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CircuitManager.Module.Helpers;

public static class Util
{
    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the last suffix is reached, then formats
    /// it with up to two decimals in the current culture. For example, 1536 gives 1.5 KB and
    /// 1048576 gives 1 MB. Null returns "0kb", and a negative value returns a fixed text instead of
    /// a number.
    /// </summary>
    public static string ToReadableFileSize(this long? bytes)
    {
        if (bytes == null)
            return "0kb";

        if (bytes < 0)
            return "Invalid size";

        string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB" };
        double? len = bytes;
        int order = 0;
        // The order bound keeps the index inside suffixes, so sizes of 1024 PB or more stay in PB
        // and show a value above 1024.
        while (len >= 1024 && order < suffixes.Length - 1)
        {
            order++;
            len /= 1024;
        }

        return $"{len:0.##} {suffixes[order]}";
    }

    /// <summary>
    /// Starts path with the given arguments and uses the application-data folder as the working
    /// directory. AppData() creates that folder first if needed, so the working directory exists.
    /// </summary>
    public static void ProcessPathStart(string path, string arguments = "")
    {
        var workingDirectory = DiretorioAplicacao();
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
        {
            FileName = path,
            Arguments = arguments,
            WorkingDirectory = workingDirectory,
        });
    }

    /// <summary>
    /// The database file sits next to the executable, not in the application-data folder used for
    /// documents.
    /// </summary>
    public static string GetDbFile()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CircuitManager.dbs");
    }

    public static string PathApplication()
    {
        return AppData();
    }

    /// <summary>
    /// Words are split on spaces with empty entries dropped, so extra spaces are ignored and an
    /// empty or all-space name gives an empty string. A null name throws.
    /// </summary>
    public static string ObterPrimeiroNome(this string nomeCompleto)
    {
        var partes = nomeCompleto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return partes.Length > 0 ? partes[0] : string.Empty;
    }

    /// <summary>
    /// The last word is returned only when there are at least two words, so a one-word name gives
    /// an empty string instead of repeating the first word.
    /// </summary>
    public static string ObterUltimoNome(this string nomeCompleto)
    {
        var partes = nomeCompleto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return partes.Length > 1 ? partes[^1] : string.Empty;
    }

    /// <summary>
    /// "A B C" gives "A C". "A" gives "A", because the last name is empty.
    /// </summary>
    public static string ObterNomeReduzido(this string nomeCompleto)
    {
        string primeiro = ObterPrimeiroNome(nomeCompleto);
        string ultimo = ObterUltimoNome(nomeCompleto);

        return string.IsNullOrEmpty(ultimo) ? primeiro : $"{primeiro} {ultimo}";
    }

    /// <summary>
    /// Turns the text into an absolute path, where relative input resolves against the current
    /// directory. It strips characters that are invalid in file or path names from every segment,
    /// then creates the whole chain with Directory.CreateDirectory, which also succeeds when the
    /// folder exists. Empty or whitespace-only input throws ArgumentException.
    /// </summary>
    public static DirectoryInfo CreateDirectorySafe(this string rawPath)
    {
        if (string.IsNullOrWhiteSpace(rawPath))
            throw new ArgumentException("O caminho não pode ser vazio ou somente espaços.", nameof(rawPath));

        var full = Path.GetFullPath(rawPath.Trim());

        var invalidFileChars = Path.GetInvalidFileNameChars();
        var invalidPathChars = Path.GetInvalidPathChars();

        // Each segment is filtered character by character. On Windows the colon is an invalid
        // file-name character, so a drive segment such as "C:" becomes "C". That is why the
        // rebuild below puts the real root back and skips that first segment.
        var segments = full
            .Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries)
            .Select(seg => new string(seg
                .Where(c => !invalidFileChars.Contains(c) && !invalidPathChars.Contains(c))
                .ToArray()));

        // For "C:\a\b" the root "C:\" is kept verbatim and the remaining segments are combined
        // after it; a root without a drive ("/" on Unix) gave no segment, so nothing is dropped.
        var rebuilt = (Path.IsPathRooted(full)
            ? Path.GetPathRoot(full) + Path.Combine(segments.Skip(Path.GetPathRoot(full).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length > 0 ? 1 : 0).ToArray())
            : Path.Combine([.. segments]))
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        return Directory.CreateDirectory(rebuilt);
    }

    /// <summary>
    /// Builds the CircuitManager folder inside the user's roaming application-data folder and
    /// creates it on first use. Every document folder in this class is rooted here.
    /// </summary>
    public static string AppData()
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CircuitManager");
        if (!Directory.Exists(path))
        {
            CreateDirectorySafe(path);
        }
        return path;
    }

    public static string AppExe()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// Without a visit or a congregation, files go to the shared Visitas folder. Otherwise they go
    /// to AppData\circuit\congregation\DataCompleta text, with each part passed through
    /// NormalizeFilename so that characters such as slashes are dropped.
    /// </summary>
    public static string DiretorioCongregacaoVisita(this Visita visita)
    {
        if (visita?.Congregacao == null)
        {
            string caminhoGeral = Path.Combine(Util.AppData(), "Visitas");
            if (!Directory.Exists(caminhoGeral))
            {
                caminhoGeral.CreateDirectorySafe();
            }
            return caminhoGeral;
        }

        var circuitoNome = visita.Congregacao?.Circuito.Descricao.NormalizeFilename();
        var congregacaoNome = visita.Congregacao?.Nome.NormalizeFilename();
        var dataNome = visita.DataCompleta.NormalizeFilename();

        var caminhoEspecifico = Path.Combine(
            Util.AppData(),
            circuitoNome,
            congregacaoNome,
            dataNome);

        if (!Directory.Exists(caminhoEspecifico))
        {
            caminhoEspecifico.CreateDirectorySafe();
        }

        return caminhoEspecifico;
    }

    /// <summary>
    /// Unlike the other helpers, this one only builds the path AppData\circuit and does not create
    /// the folder.
    /// </summary>
    public static string DiretorioCircuitoBase(this Circuito circuito)
    {
        string circuitoNome = circuito.Descricao.NormalizeFilename();
        return Path.Combine(Util.AppData(), circuitoNome);
    }

    /// <summary>
    /// Creates AppData\circuit\token when it is missing. token is used as given, without
    /// NormalizeFilename.
    /// </summary>
    public static string DiretorioCircuitoToken(this Circuito circuito, string token)
    {
        string circuitoNome = circuito.Descricao.NormalizeFilename();
        string path = Path.Combine(Util.AppData(), circuitoNome, token);
        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// Builds AppData\circuit\Escola\year for the school of the class and creates it when it is
    /// missing.
    /// </summary>
    public static string DiretorioEscolaTurma(this CircuitManager.Module.BusinessObjects.ESP.Turma turma)
    {

        string circuitoNome = turma.Escola?.Circuito.Descricao.NormalizeFilename();
        string anoNome = turma.Escola.Ano.ToString();
        string path = Path.Combine(Util.AppData(), circuitoNome, "Escola", anoNome);
        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// Counts whole years and months from the current local time, using only year and month and
    /// ignoring days. With a year difference of 5, birth month 10 and current month 3, the months
    /// come out as -7, so one year is borrowed and the result is "4 anos e 5 meses".
    /// </summary>
    public static string CalculaIdade(this DateTime date)
    {
        var hoje = DateTime.Now;
        var idadeAnos = hoje.Year - date.Year;
        var idadeMeses = hoje.Month - date.Month;

        if (idadeMeses < 0)
        {
            idadeAnos--;
            idadeMeses += 12;
        }

        return $"{idadeAnos} anos e {idadeMeses} meses";
    }

    /// <summary>
    /// Returns the same folder as AppData(); ProcessPathStart uses this name for its working
    /// directory.
    /// </summary>
    public static string DiretorioAplicacao()
    {
        return AppData();
    }

    /// <summary>
    /// Returns AppData\Cartas, created when it is missing.
    /// </summary>
    public static string DiretorioCarta()
    {
        string path = Path.Combine(AppData(), "Cartas");
        if (!Directory.Exists(path))
            CreateDirectorySafe(path);

        return path;
    }

    /// <summary>
    /// Creates the folder when it is missing and returns the argument unchanged.
    /// CreateDirectorySafe may create a cleaned form of the path, so the returned string matches
    /// the created folder only when the input holds no invalid characters.
    /// </summary>
    public static string ValidarDiretorioArquivo(string diretorio)
    {
        if (!Directory.Exists(diretorio))
            CreateDirectorySafe(diretorio);

        return diretorio;
    }

    /// <summary>
    /// The folder is AppData\Congressos\service year, shared by all circuits, and it is created
    /// when missing.
    /// </summary>
    public static string DiretorioCongresso(this CircuitManager.Module.BusinessObjects.Eventos.Congressos.Congresso congresso)
    {
        string circuitoNome = congresso.Circuito.Descricao.NormalizeFilename();
        string path = Path.Combine(AppData(), "Congressos", congresso.ServiceYear.ToString());
        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// With a null or empty addpath the folder is AppData\circuit\Assembleias. Otherwise addpath is
    /// appended as one more level, and it may itself contain separators. The folder is created when
    /// missing.
    /// </summary>
    public static string DiretorioAssembleia(this Assembleia assembleia, string addpath = null)
    {
        string circuitoNome = assembleia.Circuito.Descricao.NormalizeFilename();
        string path = string.Empty;
        if (string.IsNullOrEmpty(addpath))
            path = Path.Combine(AppData(), circuitoNome, "Assembleias");
        else
            path = Path.Combine(AppData(), circuitoNome, "Assembleias", addpath);


        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// Resolves through the annual meeting of the part, so the folder is the ReuniaoAnual one, not
    /// Assembleias.
    /// </summary>
    public static string DiretorioAssembleia(this ReuniaoAnualParte parte, string addpath = null)
    {
        return parte.Evento.DiretorioReuniaoAnual(addpath);
    }

    /// <summary>
    /// Uses the same layout as the assembly helper, under AppData\circuit\ReuniaoAnual with an
    /// optional addpath level, and creates the folder when missing.
    /// </summary>
    public static string DiretorioReuniaoAnual(this ReuniaoAnual evento, string addpath = null)
    {
        string circuitoNome = evento.Circuito.Descricao.NormalizeFilename();
        string path = string.Empty;
        if (string.IsNullOrEmpty(addpath))
            path = Path.Combine(AppData(), circuitoNome, "ReuniaoAnual");
        else
            path = Path.Combine(AppData(), circuitoNome, "ReuniaoAnual", addpath);


        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// Delegates to the part's assembly, so every part shares its assembly's folder.
    /// </summary>
    public static string DiretorioAssembleia(this AssembleiaParte assembleia, string addpath = null)
    {
        return assembleia.Assembleia.DiretorioAssembleia(addpath);
    }

    /// <summary>
    /// Builds AppData\circuit\EscolaMinisterioReino\year, plus addpath when one is given, and
    /// creates it when missing.
    /// </summary>
    public static string DiretorioEscolaMinisterioReino(this CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReino escola, string addpath = null)
    {
        string circuitoNome = escola.Circuito.Descricao.NormalizeFilename();
        string path = string.Empty;
        if (string.IsNullOrEmpty(addpath))
            path = Path.Combine(AppData(), circuitoNome, "EscolaMinisterioReino", escola.Ano.ToString());
        else
            path = Path.Combine(AppData(), circuitoNome, "EscolaMinisterioReino", escola.Ano.ToString(), addpath);

        if (!Directory.Exists(path))
        {
            path.CreateDirectorySafe();
        }
        return path;
    }

    /// <summary>
    /// Only the last folder's name is normalized; the folders above it are kept as given.
    /// </summary>
    public static void CriarDiretorio(this string path)
    {
        // Nothing is returned, so a caller that needs the folder has to repeat this combination to
        // learn the final name.
        var finalFolder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(path).NormalizeFilename());

        if (!Directory.Exists(finalFolder))
            finalFolder.CreateDirectorySafe();
    }

    /// <summary>
    /// Removes every character that is not a letter, digit, underscore, whitespace, dot or hyphen.
    /// In .NET, \w also matches accented letters, so Portuguese names keep them. For example,
    /// "SP-12/A" becomes "SP-12A". If nothing is left, the original text is returned unchanged,
    /// invalid characters included.
    /// </summary>
    public static string NormalizeFilename(this string filename)
    {
        // Remove caracteres inválidos
        var normalized = System.Text.RegularExpressions.Regex.Replace(filename, @"[^\w\s.-]", "");

        return string.IsNullOrEmpty(normalized) ? filename : normalized;
    }

    /// <summary>
    /// The PDF path for nome in diretorio. A name already used in this run (kept in usados) gets
    /// " (2)", " (3)" and so on, so each document keeps its own file.
    /// </summary>
    public static string PdfSemRepetir(string diretorio, string nome, System.Collections.Generic.ISet<string> usados)
    {
        // Names are compared with the set's own comparer and the disk is not checked, so only
        // names handed out through this set count as used. With nome "Carta" passed twice, the
        // second call finds "Carta.pdf" taken and returns "Carta (2).pdf".
        var filename = Path.Combine(diretorio, nome + ".pdf");
        for (var n = 2; usados.Contains(filename); n++)
            filename = Path.Combine(diretorio, nome + " (" + n + ").pdf");
        usados.Add(filename);
        return filename;
    }

    /// <summary>
    /// Spells a positive amount below one quadrillion in upper-case Portuguese, in reais and
    /// centavos. Zero, negative values and larger values return a fixed message instead.
    /// </summary>
    public static string EscreverExtenso(this decimal valor)
    {
        #region Escrevendo Reais
        if (valor <= 0 || valor >= 1000000000000000)
        {
            return "Valor não suportado pelo sistema.";
        }
        else
        {
            // Pads the amount to fifteen integer digits and two decimals, so each three-digit
            // group sits at a fixed offset: 0 for trillions, 3 for billions, 6 for millions, 9 for
            // thousands, 12 for units, and 15 for the separator and cents. Parsing the pieces back
            // uses the current culture, the same culture used for formatting.
            string strValor = valor.ToString("000000000000000.00");
            string valor_por_extenso = string.Empty;

            // Worked example, 1234.56. Groups 0 to 6 are zero and add nothing. Group 9 gives "UM
            // MIL E ". Group 12 adds "DUZENTOS E TRINTA E QUATRO", then " REAIS" and " E ". Group
            // 15, the separator plus 56, adds "CINQUENTA E SEIS CENTAVOS".
            for (int i = 0; i <= 15; i += 3)
            {
                valor_por_extenso += Escrever_Valor_Extenso(Convert.ToDecimal(strValor.Substring(i, 3)));
                // A scale word is added only when some text exists so far. For a zero group that
                // follows a non-zero one, neither inner branch matches and nothing is added. " E "
                // follows a scale word only when some lower group is non-zero.
                if (i == 0 & valor_por_extenso != string.Empty)
                {
                    if (Convert.ToInt32(strValor.Substring(0, 3)) == 1)
                    {
                        valor_por_extenso += " TRILHÃO" + ((Convert.ToDecimal(strValor.Substring(3, 12)) > 0) ? " E " : string.Empty);
                    }
                    else if (Convert.ToInt32(strValor.Substring(0, 3)) > 1)
                    {
                        valor_por_extenso += " TRILHÕES" + ((Convert.ToDecimal(strValor.Substring(3, 12)) > 0) ? " E " : string.Empty);
                    }
                }
                else if (i == 3 & valor_por_extenso != string.Empty)
                {
                    if (Convert.ToInt32(strValor.Substring(3, 3)) == 1)
                    {
                        valor_por_extenso += " BILHÃO" + ((Convert.ToDecimal(strValor.Substring(6, 9)) > 0) ? " E " : string.Empty);
                    }
                    else if (Convert.ToInt32(strValor.Substring(3, 3)) > 1)
                    {
                        valor_por_extenso += " BILHÕES" + ((Convert.ToDecimal(strValor.Substring(6, 9)) > 0) ? " E " : string.Empty);
                    }
                }
                else if (i == 6 & valor_por_extenso != string.Empty)
                {
                    if (Convert.ToInt32(strValor.Substring(6, 3)) == 1)
                    {
                        valor_por_extenso += " MILHÃO" + ((Convert.ToDecimal(strValor.Substring(9, 6)) > 0) ? " E " : string.Empty);
                    }
                    else if (Convert.ToInt32(strValor.Substring(6, 3)) > 1)
                    {
                        valor_por_extenso += " MILHÕES" + ((Convert.ToDecimal(strValor.Substring(9, 6)) > 0) ? " E " : string.Empty);
                    }
                }
                else if (i == 9 & valor_por_extenso != string.Empty)
                {
                    // Thousands have no singular form, so one thousand reads "UM MIL".
                    if (Convert.ToInt32(strValor.Substring(9, 3)) > 0)
                    {
                        valor_por_extenso += " MIL" + ((Convert.ToDecimal(strValor.Substring(12, 3)) > 0) ? " E " : string.Empty);
                    }
                }
                if (i == 12)
                {
                    // When the text ends with a million-or-larger scale word, all lower groups
                    // were zero, and Portuguese needs " DE" before the currency: 1000000 gives "UM
                    // MILHÃO DE REAIS". The length guard keeps the Substring calls below from
                    // starting before index 0.
                    if (valor_por_extenso.Length > 8)
                    {
                        if (valor_por_extenso.Substring(valor_por_extenso.Length - 6, 6) == "BILHÃO" | valor_por_extenso.Substring(valor_por_extenso.Length - 6, 6) == "MILHÃO")
                        {
                            valor_por_extenso += " DE";
                        }
                        else if (valor_por_extenso.Substring(valor_por_extenso.Length - 7, 7) == "BILHÕES" | valor_por_extenso.Substring(valor_por_extenso.Length - 7, 7) == "MILHÕES" | valor_por_extenso.Substring(valor_por_extenso.Length - 8, 7) == "TRILHÕES")
                        {
                            valor_por_extenso += " DE";
                        }
                        else if (valor_por_extenso.Substring(valor_por_extenso.Length - 8, 8) == "TRILHÕES")
                        {
                            valor_por_extenso += " DE";
                        }
                    }

                    // Singular or plural currency depends on the whole integer part, so 1 gives
                    // "UM REAL" and 2 or more gives "REAIS". An amount below 1 gets no currency
                    // word.
                    if (Convert.ToInt64(strValor.Substring(0, 15)) == 1)
                    {
                        valor_por_extenso += " REAL";
                    }
                    else if (Convert.ToInt64(strValor.Substring(0, 15)) > 1)
                    {
                        valor_por_extenso += " REAIS";
                    }

                    // The joining " E " is added only when there are both reais and centavos.
                    if (Convert.ToInt32(strValor.Substring(16, 2)) > 0 && valor_por_extenso != string.Empty)
                    {
                        valor_por_extenso += " E ";
                    }
                }
                if (i == 15)
                {
                    // 01 cents gives "CENTAVO", and higher values give "CENTAVOS".
                    if (Convert.ToInt32(strValor.Substring(16, 2)) == 1)
                        valor_por_extenso += " CENTAVO";
                    else if (Convert.ToInt32(strValor.Substring(16, 2)) > 1)
                        valor_por_extenso += " CENTAVOS";
                }
            }
            return valor_por_extenso;
        }
        #endregion

    }

    /// <summary>
    /// Spells one group of up to three digits, and zero or less gives an empty string. A value
    /// between 0 and 1 is the cents piece (separator plus two digits) and is scaled by 100, so 0.56
    /// becomes 56.
    /// </summary>
    private static string Escrever_Valor_Extenso(decimal valor)
    {
        if (valor <= 0)
        {
            return string.Empty;
        }
        else
        {
            string montagem = string.Empty;
            if (valor > 0 & valor < 1)
            {
                valor *= 100;
            }
            // The "000" padding yields hundreds, tens and units digits even for small groups, so
            // 56 becomes "056".
            string strValor = valor.ToString("000");
            int a = Convert.ToInt32(strValor.Substring(0, 1)); //Centena
            int b = Convert.ToInt32(strValor.Substring(1, 1)); // Dezena
            int c = Convert.ToInt32(strValor.Substring(2, 1)); // Unidade
            #region Centena
            if (a == 1)
            {
                // Exactly one hundred is "CEM". With any tens or units it becomes "CENTO", as in
                // 101, "CENTO E UM".
                montagem += ((b + c) == 0 ? "CEM" : "CENTO");
            }
            else if (a == 2)
            {
                montagem += ("DUZENTOS");
            }
            else if (a == 3)
            {
                montagem += ("TREZENTOS");
            }
            else if (a == 4)
            {
                montagem += ("QUATROCENTOS");
            }
            else if (a == 5)
            {
                montagem += ("QUINHENTOS");
            }
            else if (a == 6)
            {
                montagem += ("SEISCENTOS");
            }
            else if (a == 7)
            {
                montagem += ("SETECENTOS");
            }
            else if (a == 8)
            {
                montagem += ("OITOCENTOS");
            }
            else if (a == 9)
            {
                montagem += ("NOVECENTOS");
            }
            #endregion
            #region Dezena
            // Ten to nineteen have their own words, so the units section below is skipped when the
            // tens digit is 1: 215 gives "DUZENTOS E QUINZE".
            if (b == 1)
            {
                if (c == 0)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DEZ";
                }
                else if (c == 1)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "ONZE";
                }
                else if (c == 2)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DOZE";
                }
                else if (c == 3)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "TREZE";
                }
                else if (c == 4)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "QUATORZE";
                }
                else if (c == 5)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "QUINZE";
                }
                else if (c == 6)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DEZESSEIS";
                }
                else if (c == 7)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DEZESSETE";
                }
                else if (c == 8)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DEZOITO";
                }
                else if (c == 9)
                {
                    montagem += (a > 0 ? " E " : string.Empty) + "DEZENOVE";
                }


            }
            else if (b == 2)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "VINTE";
            }
            else if (b == 3)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "TRINTA";
            }
            else if (b == 4)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "QUARENTA";
            }
            else if (b == 5)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "CINQUENTA";
            }
            else if (b == 6)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "SESSENTA";
            }
            else if (b == 7)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "SETENTA";
            }
            else if (b == 8)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "OITENTA";
            }
            else if (b == 9)
            {
                montagem += (a > 0 ? " E " : string.Empty) + "NOVENTA";
            }
            #endregion
            #region Unidades
            // " E " joins the units to a preceding hundreds or tens word, so 234 gives "DUZENTOS E
            // TRINTA E QUATRO", while 4 alone gets no connector.
            if (strValor.Substring(1, 1) != "1" & c != 0 & montagem != string.Empty)
            {
                montagem += " E ";
            }
            if (strValor.Substring(1, 1) != "1")
            {
                if (c == 1)
                {


                    montagem += "UM";
                }
                else if (c == 2)
                {
                    montagem += "DOIS";
                }
                else if (c == 3)
                {
                    montagem += "TRÊS";
                }
                else if (c == 4)
                {
                    montagem += "QUATRO";
                }
                else if (c == 5)
                {
                    montagem += "CINCO";
                }
                else if (c == 6)
                {
                    montagem += "SEIS";
                }
                else if (c == 7)
                {
                    montagem += "SETE";
                }
                else if (c == 8)
                {
                    montagem += "OITO";
                }
                else if (c == 9)
                {
                    montagem += "NOVE";
                }
            }
            #endregion
            return montagem;
        }

    }

    /// <summary>
    /// Tries to open the file for reading and writing with no sharing. Any IOException counts as
    /// locked, including the FileNotFoundException thrown for a missing file. Other exceptions,
    /// such as UnauthorizedAccessException, reach the caller.
    /// </summary>
    public static bool IsFileLocked(string filePath)
    {
        try
        {
            using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException)
        {
            return true;
        }
        return false;
    }
}
