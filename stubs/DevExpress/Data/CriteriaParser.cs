// Stand-in for DevExpress Data (DevExpress.Data.Filtering): a parser for the criteria language as the project writes it
// (properties in brackets or bare, ^. parent references, ? parameters, literals, And/Or/Not, comparisons, Is Null, In,
// Between, Like, functions, collection aggregates such as [Visitas][cond].Count() and ##Enum#Type,Value#).
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Recursive-descent parser that turns criteria text into a CriteriaOperator tree, with one
    /// cursor (pos) shared by every method and a counter that hands each '?' the next element of
    /// the parameters array in order. Parse returns null for blank input, starts at Ou, and throws
    /// if text is left over after the expression. Precedence runs Or, And, Not, comparison (Is
    /// Null, In, Between, Like, operators), additive, multiplicative, unary minus, then primaries.
    /// A property path may be followed by a bracketed condition and an aggregate name, which
    /// becomes an AggregateOperand, or a JoinOperand when the path is written in angle brackets.
    /// Errors raise CriteriaParserException with the text and cursor position.
    /// </summary>
    public class CriteriaParserException(string message) : Exception(message) { }

    internal sealed class CriteriaParser
    {
        private static readonly string[] Agregados = ["Count", "Exists", "Sum", "Min", "Max", "Avg", "Single"];
        private readonly string texto;
        private readonly object[] parametros;
        private int pos;
        private int proximoParametro;

        private CriteriaParser(string texto, object[] parametros)
        {
            this.texto = texto;
            this.parametros = parametros ?? [];
        }

        public static CriteriaOperator Parse(string criteria, object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria))
            {
                return null;
            }
            var parser = new CriteriaParser(criteria, parameters);
            CriteriaOperator resultado = parser.Ou();
            parser.Espacos();
            if (parser.pos < parser.texto.Length)
            {
                throw parser.Erro("unexpected text");
            }
            return resultado;
        }

        private CriteriaParserException Erro(string motivo) => new($"Criteria '{texto}': {motivo} at {pos}.");

        private void Espacos()
        {
            while (pos < texto.Length && char.IsWhiteSpace(texto[pos]))
            {
                pos++;
            }
        }

        private char Atual => pos < texto.Length ? texto[pos] : '\0';

        private bool Simbolo(string s)
        {
            Espacos();
            if (string.CompareOrdinal(texto, pos, s, 0, s.Length) == 0)
            {
                pos += s.Length;
                return true;
            }
            return false;
        }

        private bool Palavra(string palavra)
        {
            Espacos();
            if (pos + palavra.Length <= texto.Length && string.Compare(texto, pos, palavra, 0, palavra.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (pos + palavra.Length == texto.Length || !EhLetra(texto[pos + palavra.Length])))
            {
                pos += palavra.Length;
                return true;
            }
            return false;
        }

        private static bool EhLetra(char c) => char.IsLetterOrDigit(c) || c == '_';

        private void Esperar(string s)
        {
            if (!Simbolo(s))
            {
                throw Erro($"'{s}' expected");
            }
        }

        private CriteriaOperator Ou()
        {
            CriteriaOperator esquerda = E();
            var lista = new List<CriteriaOperator> { esquerda };
            while (Palavra("Or") || Simbolo("||"))
            {
                lista.Add(E());
            }
            return lista.Count == 1 ? esquerda : new GroupOperator(GroupOperatorType.Or, lista);
        }

        private CriteriaOperator E()
        {
            CriteriaOperator esquerda = Nao();
            var lista = new List<CriteriaOperator> { esquerda };
            while (Palavra("And") || Simbolo("&&"))
            {
                lista.Add(Nao());
            }
            return lista.Count == 1 ? esquerda : new GroupOperator(GroupOperatorType.And, lista);
        }

        private CriteriaOperator Nao()
        {
            Espacos();
            if (Palavra("Not"))
            {
                return new NotOperator(Nao());
            }
            if (Atual == '!' && (pos + 1 >= texto.Length || texto[pos + 1] != '='))
            {
                pos++;
                return new NotOperator(Nao());
            }
            return Comparacao();
        }

        private CriteriaOperator Comparacao()
        {
            CriteriaOperator esquerda = Soma();
            Espacos();
            int inicio = pos;
            if (Palavra("Is"))
            {
                bool negado = Palavra("Not");
                if (!Palavra("Null"))
                {
                    throw Erro("'Null' expected");
                }
                CriteriaOperator nulo = new NullOperator(esquerda);
                return negado ? new NotOperator(nulo) : nulo;
            }
            bool nao = Palavra("Not");
            if (Palavra("In"))
            {
                Esperar("(");
                var itens = new List<CriteriaOperator>();
                if (!Simbolo(")"))
                {
                    do
                    {
                        itens.Add(Ou());
                    }
                    while (Simbolo(","));
                    Esperar(")");
                }
                CriteriaOperator em = new InOperator(esquerda, itens);
                return nao ? new NotOperator(em) : em;
            }
            if (Palavra("Between"))
            {
                Esperar("(");
                CriteriaOperator de = Ou();
                Esperar(",");
                CriteriaOperator ate = Ou();
                Esperar(")");
                CriteriaOperator entre = new BetweenOperator(esquerda, de, ate);
                return nao ? new NotOperator(entre) : entre;
            }
            if (Palavra("Like"))
            {
                CriteriaOperator como = new BinaryOperator(esquerda, Soma(), BinaryOperatorType.Like);
                return nao ? new NotOperator(como) : como;
            }
            if (nao)
            {
                pos = inicio;
                return esquerda;
            }
            (string simbolo, BinaryOperatorType tipo)[] operadores =
            [
                ("==", BinaryOperatorType.Equal), ("<>", BinaryOperatorType.NotEqual), ("!=", BinaryOperatorType.NotEqual),
                ("<=", BinaryOperatorType.LessOrEqual), (">=", BinaryOperatorType.GreaterOrEqual), ("=", BinaryOperatorType.Equal),
                ("<", BinaryOperatorType.Less), (">", BinaryOperatorType.Greater)
            ];
            foreach (var (simbolo, tipo) in operadores)
            {
                if (Simbolo(simbolo))
                {
                    return new BinaryOperator(esquerda, Soma(), tipo);
                }
            }
            return esquerda;
        }

        private CriteriaOperator Soma()
        {
            CriteriaOperator esquerda = Produto();
            while (true)
            {
                Espacos();
                if (Atual == '+')
                {
                    pos++;
                    esquerda = new BinaryOperator(esquerda, Produto(), BinaryOperatorType.Plus);
                }
                else if (Atual == '-')
                {
                    pos++;
                    esquerda = new BinaryOperator(esquerda, Produto(), BinaryOperatorType.Minus);
                }
                else
                {
                    return esquerda;
                }
            }
        }

        private CriteriaOperator Produto()
        {
            CriteriaOperator esquerda = Unario();
            while (true)
            {
                Espacos();
                BinaryOperatorType? tipo = Atual switch { '*' => BinaryOperatorType.Multiply, '/' => BinaryOperatorType.Divide, '%' => BinaryOperatorType.Modulo, _ => null };
                if (tipo == null)
                {
                    return esquerda;
                }
                pos++;
                esquerda = new BinaryOperator(esquerda, Unario(), tipo.Value);
            }
        }

        private CriteriaOperator Unario()
        {
            Espacos();
            if (Atual == '-' && !(pos + 1 < texto.Length && char.IsDigit(texto[pos + 1])))
            {
                pos++;
                return new UnaryOperator(UnaryOperatorType.Minus, Unario());
            }
            return Primario();
        }

        private CriteriaOperator Primario()
        {
            Espacos();
            char c = Atual;
            if (c == '(')
            {
                pos++;
                CriteriaOperator dentro = Ou();
                Esperar(")");
                return dentro;
            }
            if (c == '?')
            {
                pos++;
                if (proximoParametro >= parametros.Length)
                {
                    throw Erro("missing parameter value");
                }
                return new OperandValue(parametros[proximoParametro++]);
            }
            if (c == '\'')
            {
                return new OperandValue(Texto());
            }
            if (c == '#')
            {
                return Cerquilha();
            }
            if (c == '{')
            {
                int fim = texto.IndexOf('}', pos);
                string guid = texto.Substring(pos + 1, fim - pos - 1);
                pos = fim + 1;
                return new OperandValue(Guid.Parse(guid));
            }
            if (char.IsDigit(c) || c == '-' || (c == '.' && pos + 1 < texto.Length && char.IsDigit(texto[pos + 1])))
            {
                return Numero();
            }
            if (c == '[' || c == '^')
            {
                return Propriedade();
            }
            if (EhLetra(c) || c == '@')
            {
                int inicio = pos;
                string nome = Identificador();
                switch (nome.ToLowerInvariant())
                {
                    case "true": return new OperandValue(true);
                    case "false": return new OperandValue(false);
                    case "null": return new OperandValue(null);
                    case "this" when !(Atual == '.'): return new OperandProperty("This");
                }
                Espacos();
                if (Atual == '(')
                {
                    if (Agregados.Contains(nome, StringComparer.OrdinalIgnoreCase))
                    {
                        return Agregado(null, null, nome);
                    }
                    return Funcao(nome);
                }
                pos = inicio;
                return Propriedade();
            }
            throw Erro("operand expected");
        }

        private string Identificador()
        {
            int inicio = pos;
            while (pos < texto.Length && (EhLetra(texto[pos]) || texto[pos] == '@'))
            {
                pos++;
            }
            return texto.Substring(inicio, pos - inicio);
        }

        private string Texto()
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= texto.Length)
                {
                    throw Erro("unterminated string");
                }
                if (texto[pos] == '\'')
                {
                    if (pos + 1 < texto.Length && texto[pos + 1] == '\'')
                    {
                        sb.Append('\'');
                        pos += 2;
                        continue;
                    }
                    pos++;
                    return sb.ToString();
                }
                sb.Append(texto[pos++]);
            }
        }

        private CriteriaOperator Cerquilha()
        {
            if (texto.Substring(pos).StartsWith("##Enum#", StringComparison.Ordinal))
            {
                pos += 7;
                int fim = texto.IndexOf('#', pos);
                string[] partes = texto.Substring(pos, fim - pos).Split(',');
                pos = fim + 1;
                Type tipo = DevExpress.Persistent.Base.ReflectionHelper.FindType(partes[0].Trim()) ?? throw Erro($"enum type {partes[0]} not found");
                return new OperandValue(Enum.Parse(tipo, partes[1].Trim()));
            }
            int fimData = texto.IndexOf('#', pos + 1);
            string data = texto.Substring(pos + 1, fimData - pos - 1);
            pos = fimData + 1;
            return new OperandValue(DateTime.Parse(data, CultureInfo.InvariantCulture));
        }

        private CriteriaOperator Numero()
        {
            int inicio = pos;
            if (Atual == '-')
            {
                pos++;
            }
            while (pos < texto.Length && (char.IsDigit(texto[pos]) || texto[pos] == '.'))
            {
                pos++;
            }
            string numero = texto.Substring(inicio, pos - inicio);
            char sufixo = char.ToLowerInvariant(Atual);
            if ("mdfl".IndexOf(sufixo) >= 0 && sufixo != '\0')
            {
                pos++;
            }
            if (sufixo == 'm' || numero.Contains('.') && sufixo != 'd' && sufixo != 'f')
            {
                return new OperandValue(decimal.Parse(numero, CultureInfo.InvariantCulture));
            }
            if (sufixo == 'd' || sufixo == 'f')
            {
                return new OperandValue(double.Parse(numero, CultureInfo.InvariantCulture));
            }
            long valor = long.Parse(numero, CultureInfo.InvariantCulture);
            return new OperandValue(valor is >= int.MinValue and <= int.MaxValue ? (object)(int)valor : valor);
        }

        private CriteriaOperator Funcao(string nome)
        {
            Esperar("(");
            var argumentos = new List<CriteriaOperator>();
            if (!Simbolo(")"))
            {
                do
                {
                    argumentos.Add(Ou());
                }
                while (Simbolo(","));
                Esperar(")");
            }
            if (Enum.TryParse(nome, true, out FunctionOperatorType tipo) && tipo != FunctionOperatorType.Custom && tipo != FunctionOperatorType.None)
            {
                return new FunctionOperator(tipo, argumentos);
            }
            return new FunctionOperator(nome, argumentos.ToArray());
        }

        /// <summary>A property path ([A.B], [A].[B], A.B, ^.A), with an optional collection condition and aggregate.</summary>
        private CriteriaOperator Propriedade()
        {
            var caminho = new StringBuilder();
            while (true)
            {
                Espacos();
                if (Atual == '[')
                {
                    if (caminho.Length > 0 && texto[pos - 1] != '.')
                    {
                        break;
                    }
                    pos++;
                    int fim = texto.IndexOf(']', pos);
                    caminho.Append(texto.Substring(pos, fim - pos));
                    pos = fim + 1;
                }
                else if (Atual == '^')
                {
                    pos++;
                    caminho.Append('^');
                }
                else if (EhLetra(Atual) || Atual == '@')
                {
                    int inicio = pos;
                    string nome = Identificador();
                    Espacos();
                    if (Agregados.Contains(nome, StringComparer.OrdinalIgnoreCase) && caminho.Length > 0)
                    {
                        pos = inicio;
                        string colecao = caminho.ToString().TrimEnd('.');
                        return AgregadoOpcional(colecao, null, nome);
                    }
                    caminho.Append(nome);
                }
                else
                {
                    break;
                }
                if (Atual == '.' && pos + 1 < texto.Length && (texto[pos + 1] == '[' || texto[pos + 1] == '^' || EhLetra(texto[pos + 1])))
                {
                    pos++;
                    caminho.Append('.');
                    continue;
                }
                break;
            }
            string nomeCaminho = caminho.ToString();
            Espacos();
            if (Atual == '[')
            {
                pos++;
                CriteriaOperator condicao = Ou();
                Esperar("]");
                Espacos();
                if (Atual == '.')
                {
                    int volta = pos;
                    pos++;
                    string nome = Identificador();
                    if (Agregados.Contains(nome, StringComparer.OrdinalIgnoreCase))
                    {
                        pos -= nome.Length;
                        return AgregadoOpcional(nomeCaminho, condicao, nome);
                    }
                    pos = volta;
                }
                return Novo(nomeCaminho, condicao, Aggregate.Exists, null);
            }
            return new OperandProperty(nomeCaminho);
        }

        private CriteriaOperator AgregadoOpcional(string colecao, CriteriaOperator condicao, string nome)
        {
            Identificador();
            Espacos();
            if (Atual == '(')
            {
                pos -= 0;
                return Agregado(colecao, condicao, nome, jaLido: true);
            }
            return Novo(colecao, condicao, (Aggregate)Enum.Parse(typeof(Aggregate), nome, true), null);
        }

        private CriteriaOperator Agregado(string colecao, CriteriaOperator condicao, string nome, bool jaLido = false)
        {
            Esperar("(");
            CriteriaOperator expressao = null;
            if (!Simbolo(")"))
            {
                expressao = Ou();
                Esperar(")");
            }
            return Novo(colecao, condicao, (Aggregate)Enum.Parse(typeof(Aggregate), nome, true), expressao);
        }

        private static CriteriaOperator Novo(string colecao, CriteriaOperator condicao, Aggregate tipo, CriteriaOperator expressao)
        {
            if (colecao != null && colecao.StartsWith("<", StringComparison.Ordinal) && colecao.EndsWith(">", StringComparison.Ordinal))
            {
                return new JoinOperand(colecao.Substring(1, colecao.Length - 2), condicao, tipo, expressao);
            }
            return new AggregateOperand(colecao == null ? null : new OperandProperty(colecao), expressao, tipo, condicao);
        }
    }
}
