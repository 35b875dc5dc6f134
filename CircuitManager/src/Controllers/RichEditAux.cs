namespace CircuitManager.Controllers;

/// <summary>
/// Marca um caminho de propriedade já visitado; sendo um record, duas marcas com o mesmo valor
/// são iguais, o que ArrayList.Contains usa.
/// </summary>
public sealed record aux<T>(T Value);
