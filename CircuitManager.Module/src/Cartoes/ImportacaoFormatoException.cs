using System;

namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// Não é XLSX, ou o XLSX não é um dos dois formatos de cartão conhecidos.
    /// É o erro do leitor, e não o do importador: ele chega aqui sem abrir transação.
    /// </summary>
    public sealed class ImportacaoFormatoException : Exception
    {
        /// <summary>
        /// Carries only a message; no inner exception is kept, so the caller sees just the format
        /// text.
        /// </summary>
        public ImportacaoFormatoException(string message) : base(message) { }
    }
}
