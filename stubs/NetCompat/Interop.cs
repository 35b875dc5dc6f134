// Stand-ins for .NET Core members that net48 lacks: NativeLibrary.TryLoad and Rfc2898DeriveBytes.Pbkdf2.
using System.Reflection;
using System.Security.Cryptography;

namespace System.Runtime.InteropServices
{
    public static class NativeLibrary
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryWindows(string name);

        [DllImport("libdl.so.2", EntryPoint = "dlopen")]
        private static extern IntPtr DlOpen(string name, int flags);

        /// <summary>
        /// Unlike .NET, which uses searchPath to choose the directories it searches, this stub
        /// ignores it. It tries the name as given and with the platform's library suffixes, each
        /// first in the calling assembly's folder and then as a bare name for the system loader.
        /// </summary>
        public static bool TryLoad(string libraryName, Assembly assembly, DllImportSearchPath? searchPath, out IntPtr handle)
        {
            var nomes = new List<string> { libraryName };
            string pasta = Path.GetDirectoryName(assembly?.Location ?? "");
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                nomes.AddRange(new[] { $"lib{libraryName}.so", $"{libraryName}.so" });
            }
            else
            {
                nomes.Add(libraryName + ".dll");
            }
            foreach (string nome in nomes.SelectMany(n => string.IsNullOrEmpty(pasta) ? new[] { n } : new[] { Path.Combine(pasta, n), n }))
            {
                try
                {
                    handle = Environment.OSVersion.Platform == PlatformID.Unix ? DlOpen(nome, 2) : LoadLibraryWindows(nome);
                }
                catch (DllNotFoundException)
                {
                    handle = IntPtr.Zero;
                }
                catch (EntryPointNotFoundException)
                {
                    handle = IntPtr.Zero;
                }
                if (handle != IntPtr.Zero)
                {
                    return true;
                }
            }
            handle = IntPtr.Zero;
            return false;
        }
    }
}

namespace System.Security.Cryptography
{
    public static class Rfc2898DeriveBytesCompat
    {
        extension(Rfc2898DeriveBytes)
        {
            /// <summary>PBKDF2 (RFC 8018) with the given HMAC hash; unlike the net48 constructor it takes any salt length.</summary>
            public static byte[] Pbkdf2(byte[] password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
            {
                using HMAC hmac = hashAlgorithm.Name switch
                {
                    "SHA1" => new HMACSHA1(password),
                    "SHA256" => new HMACSHA256(password),
                    "SHA384" => new HMACSHA384(password),
                    "SHA512" => new HMACSHA512(password),
                    _ => throw new CryptographicException($"Unknown hash algorithm {hashAlgorithm.Name}")
                };
                byte[] saida = new byte[outputLength];
                int bloco = 1;
                // Unlike .NET's Pbkdf2, which throws ArgumentOutOfRangeException when iterations
                // is below one, this stub runs one HMAC per block for a count of zero or less, so
                // it returns the same bytes as a count of one.
                for (int pos = 0; pos < outputLength; bloco++)
                {
                    byte[] entrada = salt.Concat(new[] { (byte)(bloco >> 24), (byte)(bloco >> 16), (byte)(bloco >> 8), (byte)bloco }).ToArray();
                    byte[] u = hmac.ComputeHash(entrada);
                    byte[] t = (byte[])u.Clone();
                    for (int i = 1; i < iterations; i++)
                    {
                        u = hmac.ComputeHash(u);
                        for (int j = 0; j < t.Length; j++)
                        {
                            t[j] ^= u[j];
                        }
                    }
                    int n = Math.Min(t.Length, outputLength - pos);
                    Array.Copy(t, 0, saida, pos, n);
                    pos += n;
                }
                return saida;
            }
        }
    }
}
