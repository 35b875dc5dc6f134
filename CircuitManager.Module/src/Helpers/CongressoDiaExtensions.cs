/*
 * Maps the three congress days of CongressoDia to .NET DayOfWeek values and rejects any other
 * value.
 */
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using System;

namespace CircuitManager.Module.Helpers
{
    public static class CongressoDiaExtensions
    {
        public static DayOfWeek ToDayOfWeek(this CongressoDia dia)
        {
            // Any other value, including an undefined integer cast to the enum, throws
            // ArgumentOutOfRangeException with the value in its message.
            return dia switch
            {
                CongressoDia.Sexta => DayOfWeek.Friday,
                CongressoDia.Sabado => DayOfWeek.Saturday,
                CongressoDia.Domingo => DayOfWeek.Sunday,
                _ => throw new ArgumentOutOfRangeException(nameof(dia), $"Valor inesperado: {dia}")
            };
        }
    }
}
