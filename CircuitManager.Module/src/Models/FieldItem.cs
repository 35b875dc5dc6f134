/*
 * Tree node for building mail-merge fields in a document: each item maps its CLR FieldType to a
 * Word MERGEFIELD code, with an optional format switch, and to an SVG icon. It serves as an XAF
 * domain component and exposes Childrens and ParentItem through the explicit ITreeNode members.
 * GetTypeField decides the switch used by GetMergeField. GetSvgImage runs its own type checks and
 * adds Guid, byte[] and an ImageNameAttribute fallback.
 */
namespace CircuitManager.Module.Models
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.CompilerServices;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.DC;
    using DevExpress.ExpressApp.Model;
    using DevExpress.ExpressApp.Security.Strategy;
    using DevExpress.Persistent.Base;
    using DevExpress.Persistent.Base.General;
    using DevExpress.Persistent.Validation;
    using DevExpress.Utils.Svg;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB.Exceptions;

    [DomainComponent]
    public class FieldItem : ITreeNode, ITreeNodeSvgImageProvider, IHideToolBar
    {
        /// <summary>
        /// Only the name constructor creates this list; the parameterless one leaves it null.
        /// </summary>
        private BindingList<FieldItem> childrens;
        protected ITreeNode Parent => ParentItem;

        protected IBindingList Children => Childrens;

        [Browsable(false)]
        public bool Especial { get; set; }

        [Browsable(true)]
        public string Label { get; set; } = "";

        [Browsable(false)]
        public bool Insert { get; set; } = true;

        [Browsable(false)]
        public string Format { get; set; } = "";

        /// <summary>
        /// Defaults to object, which GetTypeField reports as "string" and which gets the
        /// "BO_Product" icon.
        /// </summary>
        [Browsable(false)]
        public Type FieldType { get; set; } = typeof(object);

        public FieldItem() { }

        /// <summary>
        /// Sets both Name and Label to the given name and starts with an empty child list.
        /// </summary>
        public FieldItem(string name = "")
        {
            this.childrens = new BindingList<FieldItem>();
            Name = name;
            Label = name;
        }

        private FieldItem ParentItem { get; set; }

        [Browsable(false)]
        public bool CustomFormat { get; set; }

        public BindingList<FieldItem> Childrens { get => childrens; set => childrens = value; }

        [Browsable(false)]
        public string Name { get; set; }

        /// <summary>
        /// Word field codes use \# for a numeric picture and \@ for a date-time picture. Without
        /// CustomFormat, a double field named Valor gives ' MERGEFIELD Valor \# "0.00"', and a
        /// DateTime field uses "dd/MM/yyyy".
        /// </summary>
        public string GetMergeField()
        {
            string name = string.Format(@"{0}", Name);
            // For special items Name is itself a composite format string with Format as argument
            // {0}, so Name "X {0}" with Format "Y" returns "X Y".
            if (Especial) return string.Format(Name, Format);
            if (!CustomFormat)
            {
                switch (GetTypeField())
                {
                    case "bool":
                        return string.Format(@" MERGEFIELD {0} ", name);
                    case "number":
                        return string.Format(@" MERGEFIELD {0} ", name);
                    case "float":
                        return string.Format(@" MERGEFIELD {0} \# ""{1}""", name, "0.00");
                    case "date":
                        return string.Format(@" MERGEFIELD {0} \@ ""{1}""", name, "dd/MM/yyyy");
                    case "time":
                        return string.Format(@" MERGEFIELD {0} \@ ""{1}""", name, "HH:mm");
                    default:
                        return string.Format(@" MERGEFIELD {0} ", name);
                }
            }
            else
            {
                // With CustomFormat, bool still gets no switch, number and float use Format as a
                // \# picture, and date, time and every other type use it as a \@ picture.
                switch (GetTypeField())
                {
                    case "bool":
                        return string.Format(@" MERGEFIELD {0} ", name);
                    case "number":
                        return string.Format(@" MERGEFIELD {0} \# ""{1}""", name, Format);
                    case "float":
                        return string.Format(@" MERGEFIELD {0} \# ""{1}""", name, Format);
                    case "date":
                        return string.Format(@" MERGEFIELD {0} \@ ""{1}""", name, Format);
                    case "time":
                        return string.Format(@" MERGEFIELD {0} \@ ""{1}""", name, Format);
                    default:
                        return string.Format(@" MERGEFIELD {0} \@ ""{1}""", name, Format);
                }
            }
        }

        /// <summary>
        /// Compares FieldType by exact type, so nullable types such as int?, and Guid, byte[] and
        /// enums, all fall through to "string".
        /// </summary>
        public string GetTypeField()
        {
            string result = "string";

            if (FieldType == typeof(Int32))
                result = "number";
            else if (FieldType == typeof(String))
                result = "string";
            else if (FieldType == typeof(TimeSpan))
                result = "time";
            else if (FieldType == typeof(DateTime))
                result = "date";
            else if (FieldType == typeof(Double))
                result = "float";
            else if (FieldType == typeof(Decimal))
                result = "float";
            else if (FieldType == typeof(Boolean))
                result = "bool";
            else if (FieldType == typeof(Char))
                result = "string";
            else if (FieldType == typeof(Int16))
                result = "number";
            else if (FieldType == typeof(Int64))
                result = "number";
            else if (FieldType == typeof(Single))
                result = "float";

            return result;
        }

        #region IImageNode Members
        ITreeNode ITreeNode.Parent => ParentItem;


        IBindingList ITreeNode.Children => Childrens;
        #endregion
        #region IImageNode Members
        public SvgImage GetSvgImage() => GetSvgImage(out _);

        /// <summary>
        /// Checks exact types first and then an ImageNameAttribute on FieldType; if neither
        /// matches, "BO_Product" is kept. The chosen name is resolved through the XAF image loader
        /// into an SVG image.
        /// </summary>
        public SvgImage GetSvgImage(out string imageName)
        {
            imageName = "BO_Product";
            if (FieldType == typeof(Int32))
                imageName = "Integer";
            else if (FieldType == typeof(String))
                imageName = "String";
            else if (FieldType == typeof(TimeSpan))
                imageName = "Time";
            else if (FieldType == typeof(DateTime))
                imageName = "Date";
            else if (FieldType == typeof(Double))
                imageName = "Float";
            else if (FieldType == typeof(Decimal))
                imageName = "Float";
            else if (FieldType == typeof(Boolean))
                imageName = "Bool";
            else if (FieldType == typeof(Guid))
                imageName = "Guid";
            else if (FieldType == typeof(Byte[]))
                imageName = "Array";
            else if (FieldType == typeof(Char))
                imageName = "String";
            else if (FieldType == typeof(Int16))
                imageName = "Integer";
            else if (FieldType == typeof(Int64))
                imageName = "Integer";
            else if (FieldType == typeof(Single))
                imageName = "Float";
            else if (System.Attribute.IsDefined(FieldType, typeof(ImageNameAttribute)))
            {
                ImageNameAttribute attribute = (ImageNameAttribute)System.Attribute.GetCustomAttribute(FieldType, typeof(ImageNameAttribute));
                imageName = attribute.ImageName;
            }
            return DevExpress.ExpressApp.Utils.ImageLoader.Instance.GetImageInfo(imageName).CreateSvgImage();
        }
        #endregion

    }
}
