/*
 * An init-only data holder in which Cartao nests per-year PortatilAnoServico records holding
 * PortatilMes entries, and dates stay as unparsed strings.
 */
namespace CircuitManager.Module.Painel;

public sealed class PortatilPublicador
{
	public string? Id { get; init; }

	public string? Nome { get; init; }

	public string? Nascimento { get; init; }

	public string? Batismo { get; init; }

	public bool Masculino { get; init; }

	public bool Ungido { get; init; }

	public bool Anciao { get; init; }

	public bool Servo { get; init; }

	public bool Pioneiro { get; init; }

	public bool PioneiroEspecial { get; init; }

	public bool Missionario { get; init; }

	/// <summary>
	/// These lists default to empty, so an instance built without them yields no entries rather
	/// than null.
	/// </summary>
	public IReadOnlyList<int> Etiquetas { get; init; } = [];

	public string? Anotacoes { get; init; }

	public string? Recomendacao { get; init; }

	public IReadOnlyList<PortatilFamiliar> Familia { get; init; } = [];

	public IReadOnlyList<PortatilAnoServico> Cartao { get; init; } = [];
}
