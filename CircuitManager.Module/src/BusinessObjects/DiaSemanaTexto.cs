namespace CircuitManager.Module.BusinessObjects
{
    /// <summary>
    /// Nome dos dias da semana em português para exibição ao usuário
    /// (o número segue <see cref="DayOfWeek"/>: domingo = 0).
    /// </summary>
    public static class DiaSemanaTexto
    {
        /// <summary>
        /// The order must match the numbering of DiaSemana, Sunday first.
        /// </summary>
        private static readonly string[] Nomes =
            { "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira",
              "Quinta-feira", "Sexta-feira", "Sábado" };
        private static readonly string[] Curtos =
            { "Domingo", "Segunda", "Terça", "Quarta", "Quinta", "Sexta", "Sábado" };

        /// <summary>
        /// Any value outside 0..6 throws IndexOutOfRangeException.
        /// </summary>
        public static string Texto(this DiaSemana dia) => Nomes[(int)dia];
        public static string TextoCurto(this DiaSemana dia) => Curtos[(int)dia];
    }
}
