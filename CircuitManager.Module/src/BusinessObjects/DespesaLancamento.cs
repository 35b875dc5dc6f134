/*
 * Records one expense entry of a visit: a description, a note, an amount and an optional receipt
 * image held by the file-system store. Visita is one side of the Visita-Lancamentos association,
 * so entries appear in that visit's collection. On save, a computed rule rejects a receipt whose
 * file name lacks an image extension.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects;

[NavigationItem("Tabelas")]
[XafDisplayName("Lançamentos")]
[ImageName("Demo_SalesOverview")]
[DefaultProperty(nameof(Descricao))]
[VisibleInReports]
[VisibleInDashboards]
[Persistent("DespesaLancamentos")]
[CircuitoScope("Visita.Serie.Circuito.Ativo")]
public class DespesaLancamento : BaseObject, IEditorInLoco
{
    FileSystemStoreObject documento;
    Visita visita;
    decimal valor;
    string observacao;
    string descricao;

    public DespesaLancamento(Session session) : base(session) {
    }
    public override void AfterConstruction() {
        base.AfterConstruction();
    }
    #region Visita
    [Association("Visita-Lancamentos")]
    public Visita Visita {
        get => visita;
        set => SetPropertyValue(nameof(Visita), ref visita, value);
    }
    [XafDisplayName("Descrição"), Size(100)]
    public string Descricao {
        get { return descricao; }
        set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
    }
    #endregion
    [XafDisplayName("Observação"), Size(100)]
    public string Observacao {
        get { return observacao; }
        set { SetPropertyValue(nameof(Observacao), ref observacao, value); }
    }
    public decimal Valor {
        get { return valor; }
        set { SetPropertyValue(nameof(Valor), ref valor, value); }
    }
    [ExpandObjectMembers(ExpandObjectMembers.Never), FileTypeFilter("Comprovante (apenas imagem)", 1, "*.jpg", "*.jpeg", "*.png")]
    public FileSystemStoreObject Documento {
        get => documento;
        set => SetPropertyValue(nameof(Documento), ref documento, value);
    }

    /// <summary>
    /// A null Documento passes. Otherwise the lower-cased extension must be one of the three
    /// listed: "Recibo.PNG" yields ".png" and passes, while "recibo.pdf" fails and blocks the save.
    /// The file-type filter on Documento only shapes the picker; this rule is the check applied on
    /// save.
    /// </summary>
    [RuleFromBoolProperty("Filename valid extension", DefaultContexts.Save, "Apenas arquivos de iamgem jpg, jpeg e png são permitidos!")]
    [PersistentAlias("DocumentFileName")]
    [VisibleInListView(false), VisibleInDetailView(false)]
    protected bool FileNameExtensionValid =>
        Documento == null || new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(Documento
            .FileName.ToLower()));
}
