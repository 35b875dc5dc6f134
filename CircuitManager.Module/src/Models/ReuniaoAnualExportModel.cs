/*
 * Annual meeting export with theme, a year range and program rows shared with the assembly export.
 */
namespace CircuitManager.Module.Models
{
    using System.Collections.Generic;

    public class ReuniaoAnualExportModel
    {
        public string Tema { get; set; }
        public int AnoInicial { get; set; }
        public int AnoFinal { get; set; }
        public List<AssembleiaProgramaExportModel> Programas { get; set; } = new List<AssembleiaProgramaExportModel>();
    }
}
