using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace CircuitManager.Helpers;

public static class ConfigurationEncryptionHelper
{
    private const string connectionStringName = "ConnectionString";
    const string rsaKey = "<rsa-key>";

    static string connectionString = string.Empty;

    /// <summary>
    /// Carrega a configuração do arquivo .exe.config
    /// </summary>
    /// <param name="configFilePath"></param>
    /// <returns></returns>
    /// <exception cref="FileNotFoundException"></exception>
    public static Configuration LoadConfiguration(string configFilePath)
    {
        if (!File.Exists(configFilePath))
            throw new FileNotFoundException("Arquivo de configuração não encontrado.", configFilePath);

        var configMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
        var config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        return config;
    }

    public static void ProtectConnectionStrings()
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        ProtectConnectionStrings(config);
    }

    /// <summary>
    /// Protege a string de conexão.
    /// Com segurança RSA, criptografa a string de conexão ainda em texto puro e a grava no arquivo de configuração.
    /// Caso contrário, protege a seção <connectionStrings> usando DPAPI se ainda não estiver protegida e salva o arquivo.
    /// </summary>
    /// <param name="config">Configuração do executável</param>
    public static void ProtectConnectionStrings(Configuration config)
    {
        if (SecurityType(config) == "RSA")
        {
            if (string.IsNullOrEmpty(connectionString))
                connectionString = ConfigurationManager.ConnectionStrings[connectionStringName]?.ConnectionString;

            if (connectionString != null && connectionString.StartsWith("XpoProvider=SQLite"))
            {
                UpdateConfigFile(EncryptManager.EncryptToString(connectionString, rsaKey));
            }            
        }
        else
        {
            var section = config.ConnectionStrings;

            if (!section.SectionInformation.IsProtected)
            {
                // Protege a seção com DPAPI (DataProtectionConfigurationProvider)
                section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                // Força o salvamento das alterações
                section.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
    }

    private static bool IsDPAPI(Configuration config)
    {
        return config.AppSettings.Settings["Security"]?.Value == "DPAPI";
    }

    private static string? SecurityType(Configuration config)
    {
        return config.AppSettings.Settings["Security"]?.Value;
    }

    /// <summary>
    /// Desprotege a seção <connectionStrings> se estiver protegida.
    /// Executa a desproteção ao salvar o arquivo de configuração.
    /// Se o arquivo de configuração estiver protegido, irá desproteger a seção <connectionStrings>
    /// e salvar o arquivo. Caso contrário, não faz nada.
    /// </summary>
    public static void UnprotectConnectionStrings()
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        UnprotectConnectionStrings(config);
    }

    public static void UnprotectConnectionStrings(Configuration config)
    {
        var section = config.ConnectionStrings;

        if (section.SectionInformation.IsProtected)
        {
            // Desprotege a seção
            section.SectionInformation.UnprotectSection();
            // Força o salvamento das alterações
            section.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified); 
        }
    }

    /// <summary>
    /// Atualiza o arquivo de configuração do executável com a nova string de conexão.
    /// </summary>
    /// <param name="newConnectionString">Nova string de conexão</param>
    public static void UpdateConfigFile(string newConnectionString)
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        UpdateConfigFile(config.FilePath, newConnectionString);
    }

    /// <summary>
    /// Atualiza o arquivo .exe.config com a nova string de conexão.
    /// Cria a seção <connectionStrings> se não existir.
    /// </summary>
    /// <param name="configFilePath">Caminho do arquivo .exe.config</param>
    /// <param name="newConnectionString">Nova string de conexão</param>
    /// <exception cref="FileNotFoundException">Se o arquivo de configuração não existir</exception>
    /// <exception cref="ConfigurationErrorsException">Se o nó <configuration> não existir</exception>
    public static void UpdateConfigFile(string configFilePath, string newConnectionString)
    {
        if (!File.Exists(configFilePath))
            throw new FileNotFoundException("Arquivo de configuração não encontrado.", configFilePath);

        XmlDocument doc = new XmlDocument();
        doc.Load(configFilePath);

        var configNode = doc.SelectSingleNode("/configuration");
        if (configNode == null)
            throw new ConfigurationErrorsException("Nó <configuration> não encontrado em " + configFilePath);

        // Procura ou cria o nó connectionStrings
        var connectionStringsNode = configNode.SelectSingleNode("connectionStrings");
        if (connectionStringsNode == null)
        {
            connectionStringsNode = doc.CreateElement("connectionStrings");
            configNode.AppendChild(connectionStringsNode);
        }

        connectionStringsNode.RemoveAll();

        // Cria ou atualiza o elemento connectionString
        XmlElement connStrElem = doc.CreateElement("add");
        connStrElem.SetAttribute("name", connectionStringName);
        connStrElem.SetAttribute("connectionString", newConnectionString);
        connectionStringsNode.AppendChild(connStrElem);

        doc.Save(configFilePath);

        // Recarrega as configurações no runtime
        ConfigurationManager.RefreshSection("connectionStrings");
    }

    public static string GetConnectionString(bool publish = false, bool fullinstall = false)
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var security = SecurityType(config);

        try
        {
            if (fullinstall)
            {
                string connectionString = "XpoProvider=SQLite;Data Source=CircuitManager.dbs;Password={0}";
                return CreatePasswordConnectionString(connectionString);
            }
            else
            {
                if (security == "RSA")
                {
                    if (string.IsNullOrEmpty(connectionString))
                        connectionString = ConfigurationManager.ConnectionStrings[connectionStringName]?.ConnectionString;
                    
                    if (connectionString != null && !connectionString.StartsWith("XpoProvider=SQLite"))
                    {
                        return EncryptManager.DecryptFromString(connectionString, rsaKey);
                    }

                    return connectionString;
                }
                // DPAPI: the protected section is decrypted in memory as it is read, so the file is
                // never saved with the connection string in plain text.
                return ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            }
        }
        finally
        {
            ConfigurationEncryptionHelper.ProtectConnectionStrings();
        }
    }

    private static string CreatePasswordConnectionString(string connectionString)
    {
        UpdatePublish(true);
        string password = Guid.NewGuid().ToString();
        connectionString = String.Format(connectionString, password);
        UpdateConnectionString(connectionString);
        return connectionString;
    }

    private static string SetPasswordConnectionString(string connectionString)
    {
        UpdatePublish(true);
        string password = Guid.NewGuid().ToString();
        connectionString = string.Format(connectionString, password);

        if (!File.Exists(Util.GetDbFile()))
        {
            DatabaseHelper.StartEncryptDatabase("CircuitManager.db", Util.GetDbFile(), password);
        }

        UpdateConnectionString(connectionString);        

        return connectionString;
    }

    private static void UpdateConnectionString(string newConnectionString)
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var connectionStringsSection = config.ConnectionStrings;
        var connectionString = connectionStringsSection.ConnectionStrings[connectionStringName];

        if (connectionString != null)
        {
            connectionString.ConnectionString = newConnectionString;
            config.Save(ConfigurationSaveMode.Modified);
            // ProtectConnectionStrings encrypts this field next: it must hold the new key, not the section's cached one.
            ConfigurationEncryptionHelper.connectionString = newConnectionString;
        }
    }

    public static void UpdatePublish(bool value)
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        config.AppSettings.Settings["Publish"].Value = value.ToString();
        config.Save(ConfigurationSaveMode.Modified);

        ConfigurationManager.RefreshSection("appSettings");
    }

    public static bool PublishValue()
    {
        return Convert.ToBoolean(ConfigurationManager.AppSettings["Publish"]);
    }

    public static void CopyConnectionString()
    {
        // Caminho para o arquivo de configuração de origem
        string sourceConfigPath = "CircuitManager.backup.dll.config";

        // Caminho para o arquivo de configuração de destino
        string destinationConfigPath = "CircuitManager.dll.config";

        if (!File.Exists(sourceConfigPath) || !File.Exists(destinationConfigPath))
            return;

        // Carregar o arquivo de origem
        XmlDocument sourceConfig = new XmlDocument();
        sourceConfig.Load(sourceConfigPath);

        // Carregar o arquivo de destino
        XmlDocument destinationConfig = new XmlDocument();
        destinationConfig.Load(destinationConfigPath);

        if (VerificarConfigProtectionProvider(sourceConfig))
        {
            // Encontrar o nó <connectionStrings> no arquivo de origem
            XmlNode sourceConnectionStrings = sourceConfig.SelectSingleNode("/configuration/connectionStrings");

            // Encontrar o nó <connectionStrings> no arquivo de destino
            XmlNode destinationConnectionStrings = destinationConfig.SelectSingleNode("/configuration/connectionStrings");

            // Remover o nó <connectionStrings> existente no destino
            destinationConnectionStrings.RemoveAll();

            // Copiar os nós <add> e <configProtectionProvider> do arquivo de origem para o arquivo de destino
            foreach (XmlNode node in sourceConnectionStrings.ChildNodes)
            {
                XmlNode importedNode = destinationConfig.ImportNode(node, true);
                destinationConnectionStrings.AppendChild(importedNode);
            }

            // Copiar o atributo configProtectionProvider
            XmlAttribute configProviderAttribute = sourceConnectionStrings.Attributes["configProtectionProvider"];

            if (configProviderAttribute != null)
            {
                XmlAttribute importedAttribute = destinationConfig.CreateAttribute("configProtectionProvider");
                importedAttribute.Value = configProviderAttribute.Value;
                destinationConnectionStrings.Attributes.Append(importedAttribute);
            }

            // Salvar as alterações no arquivo de destino
            destinationConfig.Save(destinationConfigPath);
        }
    }

    public static bool VerificarConfigProtectionProvider(XmlDocument xmlDocument)
    {
        XmlNode connectionStringsNode = xmlDocument.SelectSingleNode("/configuration/connectionStrings");

        if (connectionStringsNode != null)
        {
            XmlAttribute configProtectionProviderAttribute = connectionStringsNode.Attributes["configProtectionProvider"];

            if (configProtectionProviderAttribute != null)
            {
                if (configProtectionProviderAttribute.Value == "DataProtectionConfigurationProvider")
                {
                    return true;
                }
            }
        }

        return false;
    }
}
