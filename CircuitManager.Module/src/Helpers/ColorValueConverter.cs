/*
 * XPO value converter that stores a System.Drawing.Color in an int column as its ARGB value and
 * reads it back with FromArgb, using -1 for Color.Empty.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;
using System.Drawing;

namespace CircuitManager.Module.Helpers
{
    public class ColorValueConverter : ValueConverter
    {
        public override Type StorageType
        {
            get { return typeof(int); }
        }

        public override object ConvertToStorageType(object value)
        {
            if (!(value is Color)) return null;
            var colorValue = (Color)value;
            return colorValue.IsEmpty ? -1 : colorValue.ToArgb();
        }

        public override object ConvertFromStorageType(object value)
        {
            // Any stored value that is not a boxed int, null included, converts to null rather
            // than a color.
            if (!(value is int)) return null;
            var intValue = Convert.ToInt32(value);
            return intValue == -1
                ? Color.Empty
                : Color.FromArgb(intValue);
        }
    }
}
