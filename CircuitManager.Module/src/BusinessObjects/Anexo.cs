/*
 * Stores a document attachment with a name, description and date. The file itself is held in a
 * FileSystemStoreObject. Each attachment links through named associations to Congregacao and Irmao
 * records. Name, description, date and document are all required for validation.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using CircuitManager.Module.Helpers;
using FileSystemData.BusinessObjects;

namespace CircuitManager.Module.BusinessObjects {
    [DefaultClassOptions]
    [ImageName("BO_FileAttachment"), NavigationItem("Visitas")]
    [XafDisplayName("Anexos")]
    [Persistent("Anexos")]
    [DefaultProperty("Anexos")]
    [FileAttachment(nameof(Anexo.Documento))]
    [CircuitoGlobal()]
    public class Anexo : BaseObject {
        /// <summary>
        /// The field initialiser gives new attachments the current local time. For loaded objects,
        /// the stored value replaces it.
        /// </summary>
        private DateTime data = DateTime.Now;
        private FileSystemStoreObject documento;
        private string descricao;
        private string nome;
        [Size(100), RuleRequiredField]
        public String Nome
        {
            get { return nome; }
            set { SetPropertyValue(nameof(Nome), ref nome, value); }
        }
        [Size(SizeAttribute.Unlimited), RuleRequiredField]
        [XafDisplayName("Descrição")]
        public string Descricao
        {
            get { return descricao; }
            set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
        }
        [RuleRequiredField]
        public DateTime Data
        {
            get { return data; }
            set { SetPropertyValue(nameof(Data), ref data, value); }
        }

        [ExpandObjectMembers(ExpandObjectMembers.Never), RuleRequiredField()]
        [FileTypeFilter("Documentos", 1, new string[] { "*.pdf", "*.jwpub", "*.jwlplaylist", "*.txt", "*.doc", "*.docx", "*.xls", "*.xlsx" })]
        [FileTypeFilter("Todos", 2, new string[] { "*.*" })]
        public FileSystemStoreObject Documento
        {
            get { return documento; }
            set { SetPropertyValue(nameof(Documento), ref documento, value); }
        }
        /// <summary>
        /// The association name must match the one declared on Congregacao.
        /// </summary>
        [XafDisplayName("Congregações")]
        [Association("Anexo-Congregacoes")]
        public XPCollection<Congregacao> Congregacoes
        {
            get { return GetCollection<Congregacao>(nameof(Congregacoes)); }
        }
        /// <summary>
        /// The association name must match the one declared on Irmao.
        /// </summary>
        [XafDisplayName("Irmãos")]
        [Association("Anexo-Irmaos")]
        public XPCollection<Irmao> Irmaos
        {
            get { return GetCollection<Irmao>(nameof(Irmaos)); }
        }

        public Anexo(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
