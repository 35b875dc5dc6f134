/*
 * Holds five whole-number totals grouped under one numbered statistics category for display;
 * unlike the other import types it has no JSON names, no guid and no ToString.
 */
using System.ComponentModel;

namespace CircuitManager.Models.Imports;

public class CircuitImport
{
    [Category("1 - Estatísticas")]
    [DisplayName("Partes")]
    public int Parts { get; set; }

    [Category("1 - Estatísticas")]
    [DisplayName("Congregações")]
    public int Congregations { get; set; }

    [Category("1 - Estatísticas")]
    [DisplayName("Pessoas")]
    public int Persons { get; set; }

    [Category("1 - Estatísticas")]
    [DisplayName("Anciãos")]
    public int Elders { get; set; }

    [Category("1 - Estatísticas")]
    [DisplayName("Servos")]
    public int Servants { get; set; }
}
