/*
 * Merge contract: a settable data type, its read-only name, and a BindingList of FieldItem entries
 * that can be edited but not replaced.
 */
using System.ComponentModel;

namespace CircuitManager.Module.Models
{
    public interface IMailMerge
    {
        string DataTypeName { get; }
        BindingList<FieldItem> Itens { get;  }
        Type DataType { get; set; }
    }
}
