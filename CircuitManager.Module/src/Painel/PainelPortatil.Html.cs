using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CircuitManager.Module.Painel;

/// <summary>
/// O arquivo do painel portátil: uma página HTML sem dependências que mostra o painel no navegador
/// do celular. O conteúdo (dados e anotações) vai num envelope JSON dentro da página. Com senha, o
/// envelope leva o conteúdo cifrado com AES-256-CBC e autenticado com HMAC-SHA256, as duas chaves
/// tiradas da senha por PBKDF2-SHA256 (e HMAC); o script da página faz o mesmo com o WebCrypto do navegador
/// para abrir e, ao salvar as anotações, para cifrar de novo. Sem a senha o arquivo não diz nada.
/// </summary>
public static partial class PainelPortatil
{
    private const string Formato = "CircuitManager.PainelPortatil";
    private const string IdDados = "painel-dados";
    private const int Iteracoes = 210_000;

    /// <summary>O que vai dentro da página: o conteúdo aberto, ou cifrado (Sal, Iv, Cifra e Mac em Base64).</summary>
    private sealed class Envelope
    {
        public string? Formato { get; set; }
        public int Versao { get; set; } = 1;
        public PortatilConteudo? Conteudo { get; set; }
        public int Iteracoes { get; set; }
        public string? Sal { get; set; }
        public string? Iv { get; set; }
        public string? Cifra { get; set; }
        public string? Mac { get; set; }
    }

    // The default encoder escapes <, > and &, so the JSON cannot close its script element.
    private static readonly JsonSerializerOptions Json = new()
    {
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>A página do painel; com <paramref name="senha"/>, o conteúdo vai cifrado.</summary>
    public static string GerarHtml(PortatilConteudo conteudo, string? senha)
    {
        var envelope = new Envelope { Formato = Formato };
        if (string.IsNullOrEmpty(senha))
        {
            envelope.Conteudo = conteudo;
        }
        else
        {
            byte[] sal = Aleatorio(16), iv = Aleatorio(16);
            var (chave, chaveMac) = Chaves(senha!, sal, Iteracoes);
            byte[] cifra;
            using (var aes = Aes.Create())
            using (var cifrador = aes.CreateEncryptor(chave, iv))
            {
                byte[] claro = JsonSerializer.SerializeToUtf8Bytes(conteudo, Json);
                cifra = cifrador.TransformFinalBlock(claro, 0, claro.Length);
            }
            envelope.Iteracoes = Iteracoes;
            envelope.Sal = Convert.ToBase64String(sal);
            envelope.Iv = Convert.ToBase64String(iv);
            envelope.Cifra = Convert.ToBase64String(cifra);
            envelope.Mac = Convert.ToBase64String(Mac(chaveMac, iv, cifra));
        }
        // A protected file shows nothing about the visit before it is opened, not even in the title.
        string titulo = envelope.Conteudo?.Dados is { } d ? $"Painel · {d.Congregacao} · {d.Periodo}" : "Painel portátil";
        return Pagina
            .Replace("{{TITULO}}", WebUtility.HtmlEncode(titulo))
            .Replace("{{REUNIOES}}", JsonSerializer.Serialize(Reunioes, Json))
            .Replace("{{DADOS}}", JsonSerializer.Serialize(envelope, Json));
    }

    /// <summary>
    /// O conteúdo de um painel (com as anotações feitas no celular). Senha errada ou ausente num
    /// painel protegido: <see cref="CryptographicException"/>; arquivo que não é um painel:
    /// <see cref="InvalidDataException"/> ou <see cref="JsonException"/>.
    /// </summary>
    public static PortatilConteudo LerHtml(string html, string? senha)
    {
        var achado = Regex.Match(html ?? string.Empty, $"<script[^>]*id=\"{IdDados}\"[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (!achado.Success)
        {
            throw new InvalidDataException("O arquivo não é um painel portátil do Circuit Manager.");
        }
        var envelope = JsonSerializer.Deserialize<Envelope>(achado.Groups[1].Value.Trim(), Json);
        if (envelope?.Formato != Formato)
        {
            throw new InvalidDataException("O arquivo não é um painel portátil do Circuit Manager.");
        }

        var conteudo = envelope.Conteudo;
        if (conteudo == null)
        {
            if (envelope.Sal == null || envelope.Iv == null || envelope.Cifra == null || envelope.Mac == null || envelope.Iteracoes <= 0)
            {
                throw new InvalidDataException("O painel portátil está incompleto.");
            }
            if (string.IsNullOrEmpty(senha))
            {
                throw new CryptographicException("O painel portátil é protegido por senha.");
            }
            byte[] iv = Convert.FromBase64String(envelope.Iv), cifra = Convert.FromBase64String(envelope.Cifra);
            var (chave, chaveMac) = Chaves(senha!, Convert.FromBase64String(envelope.Sal), envelope.Iteracoes);
            if (!Iguais(Mac(chaveMac, iv, cifra), Convert.FromBase64String(envelope.Mac)))
            {
                throw new CryptographicException("Senha incorreta.");
            }
            using var aes = Aes.Create();
            using var decifrador = aes.CreateDecryptor(chave, iv);
            conteudo = JsonSerializer.Deserialize<PortatilConteudo>(decifrador.TransformFinalBlock(cifra, 0, cifra.Length), Json);
        }
        if (conteudo?.Dados == null)
        {
            throw new InvalidDataException("O painel portátil não tem os dados da visita.");
        }
        conteudo.Notas ??= new PortatilNotas();
        return conteudo;
    }

    private static byte[] Aleatorio(int tamanho)
    {
        var bytes = new byte[tamanho];
        using var gerador = RandomNumberGenerator.Create();
        gerador.GetBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// PBKDF2-SHA256 of the UTF-8 password gives one 32-byte block; HMAC-SHA256 of it over "aes" and
    /// over "mac" gives the two keys (the page derives the same).
    /// </summary>
    private static (byte[] Chave, byte[] ChaveMac) Chaves(string senha, byte[] sal, int iteracoes)
    {
        using var mestre = new HMACSHA256(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(senha), sal, iteracoes, HashAlgorithmName.SHA256, 32));
        return (mestre.ComputeHash(Encoding.UTF8.GetBytes("aes")), mestre.ComputeHash(Encoding.UTF8.GetBytes("mac")));
    }

    /// <summary>HMAC-SHA256 over the IV followed by the ciphertext.</summary>
    private static byte[] Mac(byte[] chave, byte[] iv, byte[] cifra)
    {
        using var hmac = new HMACSHA256(chave);
        return hmac.ComputeHash(iv.Concat(cifra).ToArray());
    }

    private static bool Iguais(byte[] a, byte[] b)
    {
        // Compares every byte, so the time taken does not tell where the first difference is.
        int diferenca = a.Length ^ b.Length;
        for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
        {
            diferenca |= a[i] ^ b[i];
        }
        return diferenca == 0;
    }
}
