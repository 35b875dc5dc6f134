using System;
using CircuitManager.Module.BusinessObjects;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace CircuitManager.Module.DatabaseUpdate;

/// <summary>
/// Builder fluente para centralizar criação de documentos durante Database Update.
/// Facilita configuração de tipo, assignment e metadados.
/// </summary>
/// <typeparam name="TDocument">Tipo do documento a criar (ReportDataV2, Carta, ModeloEmail, etc).</typeparam>
public class DocumentCreationContext<TDocument> where TDocument : BaseObject
{
    public Session Session { get; set; }
    public string Filename { get; set; }
    public Type DataType { get; set; }
    public bool InPlace { get; set; }
    public bool Force { get; set; }
    public BaseObject Config { get; set; }
    public Action<BaseObject, TDocument> AssignAction { get; set; }
    public string NameProperty { get; set; }
    public string DisplayNameProperty { get; set; }

    /// <summary>
    /// The name and display property start out equal. WithNameProperty keeps them equal, and only
    /// setting the properties directly can make them differ.
    /// </summary>
    public DocumentCreationContext(Session session, BaseObject config = null, string nameProperty = "DisplayName")
    {
        Session = session;
        Config = config;
        InPlace = false;
        Force = false;
        NameProperty = nameProperty;
        DisplayNameProperty = nameProperty; // Geralmente o nome de exibição é o mesmo que o nome a comparar
    }

    public DocumentCreationContext<TDocument> WithFilename(string filename)
    {
        Filename = filename;
        return this;
    }

    public DocumentCreationContext<TDocument> WithDataType(Type dataType)
    {
        DataType = dataType;
        return this;
    }

    public DocumentCreationContext<TDocument> AsInPlace(bool inPlace = true)
    {
        InPlace = inPlace;
        return this;
    }

    public DocumentCreationContext<TDocument> WithForce(bool force)
    {
        Force = force;
        return this;
    }

    /// <summary>
    /// This sets both properties together, so the name being compared and the displayed name stay
    /// in step.
    /// </summary>
    public DocumentCreationContext<TDocument> WithNameProperty(string nameProperty)
    {
        NameProperty = nameProperty;
        DisplayNameProperty = nameProperty;
        return this;
    }

    /// <summary>
    /// Configura propriedades de assignment (vincula documento a propriedade de configuração).
    /// </summary>
    public DocumentCreationContext<TDocument> WithAssignment(string displayProperty, string configProperty)
    {
        // The lambda reads Filename when it runs, not when it is built, so a WithFilename call
        // made after this one still decides which name must match.
        AssignAction = (cfg, document) =>
            SetMemberUpdate(cfg, document, Filename, displayProperty, configProperty);
        return this;
    }

    /// <summary>
    /// Configura assignment customizado (ação ao ser invocada).
    /// </summary>
    public DocumentCreationContext<TDocument> WithCustomAssignment(Action<BaseObject, TDocument> customAction)
    {
        AssignAction = customAction;
        return this;
    }

    /// <summary>
    /// Configura assignment customizado com tipo específico.
    /// </summary>
    public DocumentCreationContext<TDocument> WithCustomAssignment<TConfig>(Action<TConfig, TDocument> customAction)
        where TConfig : BaseObject
    {
        // The cast throws InvalidCastException when the config passed in is not a TConfig.
        AssignAction = (cfg, document) => customAction((TConfig)cfg, document);
        return this;
    }

    /// <summary>
    /// Atribui documento consuma para propriedade de configuração se o tipo e nome coincidem.
    /// Core da lógica de vinculação (config ← documento).
    /// </summary>
    private void SetMemberUpdate(BaseObject config, TDocument document, string displayName, string displayProperty, string configProperty)
    {
        Atribuir(config, document, displayName, displayProperty, configProperty);
    }

    /// <summary>
    /// Versão genérica que aceita tipos específicos de configuração.
    /// </summary>
    public void SetMemberUpdate<TConfig>(TConfig config, TDocument document, string displayName, string displayProperty, string configProperty)
        where TConfig : BaseObject
    {
        Atribuir(config, document, displayName, displayProperty, configProperty);
    }

    /// <summary>
    /// Assignment happens only when the document's displayProperty text equals displayName; a
    /// document whose value is null never matches a non-null name.
    /// </summary>
    private static void Atribuir(BaseObject config, TDocument document, string displayName, string displayProperty, string configProperty)
    {
        // Valida que documento encontrado é do tipo correto (displayName match).
        // Garante que o documento encontrado é do tipo correto (para garantir que o match é válido).
        if (document.GetMemberValue(displayProperty)?.ToString() != displayName)
            return;

        // Preserva vínculo existente com outro documento válido.
        if (config.GetMemberValue(configProperty) is TDocument existingDocument
            && !existingDocument.IsDeleted
            && existingDocument.GetMemberValue(displayProperty)?.ToString() != displayName)
            return;

        // Atribui documento encontrado/criado à propriedade de configuração.
        config.SetMemberValue(configProperty, document);
    }
}
