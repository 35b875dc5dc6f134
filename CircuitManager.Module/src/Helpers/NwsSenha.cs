using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CircuitManager.Module.Helpers;

/// <summary>
/// Deriva a senha do arquivo do NWS a partir do PIN, por meio da biblioteca nativa.
/// </summary>
public static class NwsSenha
{
  /// <summary>
  /// SHA-free fixed size of the native output buffer: 32 bytes, which becomes 64 hex characters.
  /// </summary>
  private const int TamanhoHash = 32;

  [DllImport("NwsNativo", EntryPoint = "cm_nws_derivar", ExactSpelling = true)]
  private static extern int Derivar(byte[] pin, int tamanho, [Out] byte[] saida, int tamanhoSaida);

  /// <summary>Indica se a biblioteca nativa do NWS está presente.</summary>
  public static bool Disponivel =>
    NativeLibrary.TryLoad("NwsNativo", typeof(NwsSenha).Assembly, null, out _);

  /// <summary>
  /// Devolve o hex minúsculo de 64 caracteres derivado do PIN.
  /// </summary>
  public static string Calcular(string pin)
  {
    // A null PIN becomes empty input and surrounding whitespace is dropped. ASCII encoding turns
    // any non-ASCII character into '?'.
    var entrada = Encoding.ASCII.GetBytes(pin?.Trim() ?? "");
    var saida = new byte[TamanhoHash];
    try
    {
      // The native code returns 0 for success and 1 for a rejected PIN. Any other code is reported
      // as a general failure.
      return Derivar(entrada, entrada.Length, saida, TamanhoHash) switch
      {
        0 => Convert.ToHexString(saida).ToLowerInvariant(),
        1 => throw new ArgumentException("O PIN deve ter 8 dígitos.", nameof(pin)),
        _ => throw new InvalidOperationException("Não foi possível calcular a senha do arquivo do NWS.")
      };
    }
    finally
    {
      // This runs on success and on throw, so the raw derived bytes never outlive the call. The
      // returned hex string still holds the value.
      CryptographicOperations.ZeroMemory(saida);
    }
  }
}
