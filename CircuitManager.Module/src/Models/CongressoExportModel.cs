/*
 * Flat export shapes for a congress: theme, service year, two color strings and a list of
 * programs, each with day, number, start text, duration, display flags and an optional style id.
 */
namespace CircuitManager.Module.Models
{
    using System;
    using System.Collections.Generic;

    public class CongressoExportModel
    {
        public string Tema { get; set; }
        public int ServiceYear { get; set; }
        public string CorFundo { get; set; }
        public string CorContraste { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new model exports with no programs rather than null.
        /// </summary>
        public List<CongressoProgramaExportModel> Programas { get; set; } = new List<CongressoProgramaExportModel>();
    }

    public class CongressoProgramaExportModel
    {
        public int Dia { get; set; }
        public int Numero { get; set; }
        public string Inicio { get; set; }
        public int Duracao { get; set; }
        public string TemaDestaque { get; set; }
        public string Tema { get; set; }
        public bool Serie { get; set; }
        public bool Video { get; set; }
        public bool Visitante { get; set; }
        public string Participacao { get; set; }
        public bool Gravado { get; set; }
        public bool ExibirDetalhes { get; set; }
        public bool ExibirHora { get; set; }
        public bool Destacar { get; set; }
        public bool Exibir { get; set; }
        /// <summary>
        /// Null when the program has no style assigned.
        /// </summary>
        public Guid? EstiloId { get; set; }
    }
}
