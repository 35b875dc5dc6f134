/*
 * Pure functions for the home panel. One finds the Monday that starts a week. Others pick a
 * greeting by hour and format a date-range label in pt-BR. Another rates how close a deadline is.
 * TextoSimples turns editor content into plain text: RTF goes to a hand-written parser, HTML gets
 * its tags stripped, and whitespace is then normalized. Linhas joins non-blank lines with commas.
 */
namespace CircuitManager.Module.Painel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Regras puras (sem IO, sem object space) da home, isoladas para teste.
    /// </summary>
    public static class PainelRegras
    {
        /// <summary>
        /// Fixed culture so month names in Periodo come out in Portuguese whatever the thread
        /// culture is.
        /// </summary>
        private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

        /// <summary>Segunda-feira (início ISO) da semana que contém a data informada.</summary>
        public static DateTime InicioSemana(DateTime data)
        {
            DateTime dia = data.Date;
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, so (d + 6) % 7 counts days since
            // Monday. A Wednesday (3) goes back 2 days, and a Sunday (0) goes back 6.
            return dia.AddDays(-(((int)dia.DayOfWeek + 6) % 7));
        }

        /// <summary>Saudação pelo horário local.</summary>
        public static string Saudacao(DateTime agora)
        {
            // Hours 0 to 11 give "Bom dia", 12 to 17 give "Boa tarde", and 18 to 23 give "Boa
            // noite".
            return agora.Hour switch
            {
                < 12 => "Bom dia",
                < 18 => "Boa tarde",
                _ => "Boa noite",
            };
        }

        /// <summary>Rótulo de período entre duas datas (dia, mês ou ano distintos).</summary>
        public static string Periodo(DateTime inicio, DateTime fim)
        {
            // The year is checked first, so a range across years always shows full numeric dates
            // even when the months match. Within one month only the end carries the month name, as
            // in "3 a 9 de março".
            if (inicio.Year != fim.Year) return $"{inicio:dd/MM/yyyy} a {fim:dd/MM/yyyy}";
            if (inicio.Month != fim.Month) return $"{inicio.ToString("d 'de' MMMM", PtBr)} a {fim.ToString("d 'de' MMMM", PtBr)}";
            return $"{inicio.Day} a {fim.ToString("d 'de' MMMM", PtBr)}";
        }

        /// <summary>Severidade do prazo: crítico se vencido, atenção na semana, senão null.</summary>
        public static PainelSeveridade? SeveridadePrazo(DateTime prazo, DateTime hoje)
        {
            // prazo is cut to its date but hoje is compared as given. For a deadline on day 10,
            // hoje from day 3 through midnight of day 10 gives Atencao, day 11 gives Critico, and
            // day 2 or earlier gives null.
            if (hoje > prazo.Date) return PainelSeveridade.Critico;
            return hoje >= prazo.Date.AddDays(-7) ? PainelSeveridade.Atencao : null;
        }

        // Destinos RTF cujo conteúdo não é texto (fontes, cores, estilos, metadados).
        private static readonly HashSet<string> DestinosIgnorados = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer",
            "headerl", "headerr", "footerl", "footerr", "generator", "themedata",
            "colorschememapping", "latentstyles", "datastore", "xmlnstbl", "listtable",
            "listoverridetable", "rsidtbl", "object", "fldinst", "filetbl", "revtbl",
            "pgdsctbl", "mmathPr",
        };

        /// <summary>Converte o conteúdo do editor (que pode ser RTF ou HTML) em texto puro com quebras simples.</summary>
        public static string TextoSimples(string conteudo)
        {
            // Null, empty or whitespace-only input returns null, not an empty string.
            if (string.IsNullOrWhiteSpace(conteudo)) return null;

            string texto = conteudo.TrimStart();

            // Detection looks only at the start after leading whitespace; anything that is neither
            // RTF nor begins with '<' passes through as plain text.
            if (texto.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                texto = RtfParaTexto(texto);
            }
            else if (texto.StartsWith('<'))
            {
                // Line-ending tags (br, /p, /div, /li) and any other closing tag become "\n", and
                // all other tags are dropped. Entities are decoded last, so an escaped "&lt;"
                // survives as a literal '<'.
                texto = WebUtility.HtmlDecode(Regex.Replace(texto,
                    @"<(br|/p|/div|/li)[^>]*>|<[^>]+>",
                    m => m.Value.StartsWith("<br") || m.Value.StartsWith("</") ? "\n" : string.Empty));
            }

            // Runs of spaces and tabs collapse to one space.
            texto = Regex.Replace(texto, @"[ \t]+", " ");
            // Whitespace around a line break collapses into one newline, so blank lines vanish: "a
            // \n\n  b" becomes "a\nb".
            texto = Regex.Replace(texto, @"\s*\n\s*", "\n").Trim();
            return texto.Length == 0 ? null : texto;
        }

        /// <summary>Converte documento RTF em texto puro (parsing manual, sem dependência do editor).</summary>
        private static string RtfParaTexto(string rtf)
        {
            var sb = new StringBuilder(rtf.Length / 4);
            var pilha = new Stack<(bool Ignorar, int Alternativos)>();
            bool ignorar = false;
            int alternativos = 1;   // caracteres alternativos após cada \uN (definido por \ucN)
            int pular = 0;   // caracteres alternativos do \uN a serem descartados

            void Acrescentar(char caractere)
            {
                if (pular > 0) { pular--; return; }
                if (!ignorar) { sb.Append(caractere); }
            }

            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                switch (c)
                {
                    // Raw line breaks in RTF source are not content; real breaks come from \par
                    // and similar words.
                    case '\r' or '\n':
                        continue;
                    case '{':
                        pilha.Push((ignorar, alternativos));
                        continue;
                    case '}':
                        // A stray '}' with nothing on the stack is skipped instead of throwing.
                        if (pilha.Count > 0) { (ignorar, alternativos) = pilha.Pop(); }
                        continue;
                    case '\\':
                        if (i + 1 >= rtf.Length) { continue; }
                        char simbolo = rtf[i + 1];
                        if (simbolo is '\\' or '{' or '}')
                        {
                            Acrescentar(simbolo);
                            i++;
                            continue;
                        }
                        // \* marks the rest of the current group as an ignorable destination.
                        if (simbolo == '*')
                        {
                            ignorar = true;
                            i++;
                            continue;
                        }
                        // \'hh reads two hex digits as one character code; the bounds check makes
                        // sure both digits exist, and i += 3 steps past the quote and both digits.
                        if (simbolo == '\'' && i + 3 < rtf.Length)
                        {
                            if (int.TryParse(rtf.AsSpan(i + 2, 2), NumberStyles.HexNumber, null, out int codigo))
                            {
                                Acrescentar((char)codigo);
                            }
                            i += 3;
                            continue;
                        }
                        // Other control symbols, such as \~ or \-, are skipped together with their
                        // symbol character.
                        if (!char.IsLetter(simbolo))
                        {
                            i++;
                            continue;
                        }

                        // Palavra de controle: letras, parâmetro numérico e espaço opcional.
                        int fim = i + 1;
                        while (fim < rtf.Length && char.IsLetter(rtf[fim])) { fim++; }
                        string palavra = rtf[(i + 1)..fim];

                        int inicioParam = fim;
                        if (fim < rtf.Length && rtf[fim] == '-') { fim++; }
                        while (fim < rtf.Length && char.IsDigit(rtf[fim])) { fim++; }
                        // A bare '-' with no digits fails to parse and leaves parametro null.
                        int? parametro = fim > inicioParam && int.TryParse(rtf.AsSpan(inicioParam, fim - inicioParam), out int valor)
                            ? valor : null;
                        if (fim < rtf.Length && rtf[fim] == ' ') { fim++; }
                        // The loop's i++ then lands on the first character after the word, its
                        // parameter and one delimiting space.
                        i = fim - 1;

                        switch (palavra)
                        {
                            case "par" or "row" or "line" or "sect" or "page":
                                Acrescentar('\n');
                                break;
                            case "tab" or "cell":
                                Acrescentar(' ');
                                break;
                            case "uc":
                                alternativos = parametro ?? 1;
                                break;
                            case "u" when parametro.HasValue:
                                int codigoUnicode = parametro.Value;
                                Acrescentar((char)(codigoUnicode < 0 ? codigoUnicode + 65536 : codigoUnicode));
                                pular = alternativos;
                                break;
                            default:
                                // Control words not listed, such as formatting words, produce
                                // nothing.
                                if (DestinosIgnorados.Contains(palavra))
                                {
                                    ignorar = true;
                                }
                                break;
                        }
                        continue;

                    default:
                        Acrescentar(c);
                        continue;
                }
            }

            return sb.ToString();
        }

        /// <summary>Junta rótulos em uma única linha, separados por vírgula.</summary>
        public static string Linhas(string texto)
        {
            // Splits on CR and LF, trims each piece and drops empty ones. " A\r\n B \n\n" becomes
            // "A, B", and whitespace-only input returns null.
            return string.IsNullOrWhiteSpace(texto)
                ? null
                : string.Join(", ", texto.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
