namespace CircuitManager.Helpers;

/// <summary>Resultado da consulta de versões.</summary>
public enum UpdateStatus
{
    Disponivel,
    Indisponivel,
    Atualizado
}
