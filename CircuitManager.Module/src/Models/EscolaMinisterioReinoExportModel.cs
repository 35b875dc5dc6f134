/*
 * Export shape for a year of the school, reusing the assembly program rows.
 */
namespace CircuitManager.Module.Models
{
    using System.Collections.Generic;

    public class EscolaMinisterioReinoExportModel
    {
        public int Ano { get; set; }
        public bool Para { get; set; }
        public List<AssembleiaProgramaExportModel> Programas { get; set; } = new List<AssembleiaProgramaExportModel>();
    }
}
