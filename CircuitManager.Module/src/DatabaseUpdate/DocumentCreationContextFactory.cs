using CircuitManager.Module.BusinessObjects;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace CircuitManager.Module.DatabaseUpdate;

/// <summary>
/// Factory static para criar contextos de documento reutilizáveis.
/// </summary>
public static class DocumentCreationContextFactory
{
    public static DocumentCreationContext<ReportDataV2> CreateReportContext(Session session, BaseObject config = null)
        => new(session, config);

    /// <summary>
    /// Carta and ModeloEmail contexts compare on "Name", while report contexts keep the
    /// "DisplayName" default.
    /// </summary>
    public static DocumentCreationContext<Carta> CreateCartaContext(Session session, BaseObject config = null)
        => new(session, config, "Name"); // Carta usa Name, não DisplayName

    public static DocumentCreationContext<ModeloEmail> CreateEmailContext(Session session, BaseObject config = null)
        => new(session, config, "Name");
}
