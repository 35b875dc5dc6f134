/*
 * ModeloEmail stores an email template: its subject in Name, the type whose fields feed the merge
 * in DataType, and the rich-text body as bytes in Template. DataType is persisted as a string
 * through TypeToStringConverter and raises DataTypeChanged only when it actually changes.
 * EmailTypeToStringConverter is a separate converter that maps a Type to its full name and back
 * with ReflectionHelper.FindType.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo.Metadata;
using System.ComponentModel.DataAnnotations.Schema;
using CircuitManager.Module.Models;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models.Emails;

namespace CircuitManager.Module.BusinessObjects
{
    [DefaultClassOptions]
    [ImageName("outlook")]
    [NavigationItem("Visitas")]
    [XafDisplayName("Modelos de Email")]
    [DefaultProperty("Name")]
    [Persistent("ModeloEmails")]
    [CircuitoGlobal]
    public class ModeloEmail : BaseObject, IRichTextMailMergeData, ISupportAdditionalMailMergeInfo, IMailMerge
    {
        [XafDisplayName("Assunto")]
        public string Name
        {
            // No backing field: XPO keeps this value in its own property storage, read and written
            // by property name.
            get => GetPropertyValue<string>(nameof(Name));
            set => SetPropertyValue(nameof(Name), value);
        }

        private Type dataType;
        [ValueConverter(typeof(TypeToStringConverter))]
        [TypeConverter(typeof(RichTextDataTypeConverter))]
        [XafDisplayName("Tipo de Dados")]
        [Size(SizeAttribute.Unlimited)]
        [EditorAlias("VisibleInReportsTypePropertyEditor")]
        [ImmediatePostData]
        public Type DataType
        {
            get => dataType;
            set
            {
                // The equality check makes DataTypeChanged fire only on a real change, not when
                // the same type is assigned again.
                if (dataType != value)
                {
                    SetPropertyValue(nameof(DataType), ref dataType, value);
                    OnDataTypeChanged();
                }
            }
        }

        private byte[] template;
        [XafDisplayName("Texto")]
        [EditorAlias(EditorAliases.RichTextPropertyEditor)]
        [ObjectValidatorIgnoreIssue(typeof(ObjectValidatorLargeNonDelayedMember))]
        public byte[] Template
        {
            get => template;
            set => SetPropertyValue(nameof(Template), ref template, value);
        }

        [NotMapped, Browsable(false)]
        public string DataTypeName
        {
            // Null when no DataType is chosen.
            get { return DataType?.FullName; }
        }

        /// <summary>
        /// Created once per instance and exposed without a setter, so callers fill and clear this
        /// same list.
        /// </summary>
        public BindingList<FieldItem> Itens { get;  } = new BindingList<FieldItem>();

        public ModeloEmail(Session session)
            : base(session)
        { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public event EventHandler DataTypeChanged;

        protected virtual void OnDataTypeChanged()
        {
            DataTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null here; virtual so a derived template can supply extra merge data.
        /// </summary>
        public virtual object GetAdditionalMailMergeInfo()
        {
            return null;
        }
    }


    public class EmailTypeToStringConverter : ValueConverter
    {
        public override Type StorageType
        {
            get { return typeof(string); }
        }
        /// <summary>
        /// Resolves a stored full type name back to a Type; a storage value that is not a string
        /// fails the cast.
        /// </summary>
        public override object ConvertFromStorageType(object stringObjectType)
        {
            return ReflectionHelper.FindType((string)stringObjectType);
        }
        public override object ConvertToStorageType(object objectType)
        {
            if ((Type)objectType == null)
            {
                return null;
            }
            if (typeof(IMailMessage).IsAssignableFrom(typeof(IMail)))
            {
                return null;
            }
            // Stores the full name, which ConvertFromStorageType later passes to
            // ReflectionHelper.FindType.
            return ((Type)objectType).FullName;
        }
    }
}
