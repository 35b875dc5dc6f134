// Stand-in for the Windows DPAPI protected-configuration provider (DpapiProtectedConfigurationProvider), which Mono lacks:
// it keeps a protected configuration section encrypted with System.Security.Cryptography.ProtectedData for the current user.
using System.Configuration;
using System.Security.Cryptography;
using System.Xml;

namespace System.Configuration
{
    public sealed class ProtectedDataConfigurationProvider : ProtectedConfigurationProvider
    {
        private static readonly byte[] Entropia = Text.Encoding.UTF8.GetBytes("CircuitManager.connectionStrings");

        public override XmlNode Encrypt(XmlNode node)
        {
            byte[] dados = ProtectedData.Protect(Text.Encoding.UTF8.GetBytes(node.OuterXml), Entropia, DataProtectionScope.CurrentUser);
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<EncryptedData><CipherData><CipherValue>" + Convert.ToBase64String(dados) + "</CipherValue></CipherData></EncryptedData>");
            return doc.DocumentElement;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            string valor = encryptedNode.SelectSingleNode("//CipherValue")?.InnerText ?? throw new ConfigurationErrorsException("Seção protegida sem CipherValue.");
            byte[] dados = ProtectedData.Unprotect(Convert.FromBase64String(valor), Entropia, DataProtectionScope.CurrentUser);
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(Text.Encoding.UTF8.GetString(dados));
            return doc.DocumentElement;
        }
    }
}
