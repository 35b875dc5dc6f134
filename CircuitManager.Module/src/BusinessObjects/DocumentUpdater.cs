/*
 * Persists a named record of when a document of a given DocumentType was last updated. It only
 * stores the three values, and LastUpdate stays DateTime.MinValue until set.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;

namespace CircuitManager.Module.BusinessObjects;

public class DocumentUpdater : BaseObject
{
    string name;
    DateTime lastUpdate;
    DocumentType documentType;
    public DocumentUpdater(Session session) : base(session) { }

    public string Name {
        get => name;
        set => SetPropertyValue(nameof(Name), ref name, value);
    }

    public DateTime LastUpdate {
        get => lastUpdate;
        set => SetPropertyValue(nameof(LastUpdate), ref lastUpdate, value);
    }

    public DocumentType DocumentType {
        get => documentType;
        set => SetPropertyValue(nameof(DocumentType), ref documentType, value);
    }
}
