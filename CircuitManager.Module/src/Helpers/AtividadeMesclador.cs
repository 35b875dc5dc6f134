/*
 * Merges one Atividade into another by moving or combining their VisitaAtividade rows, and
 * collapses duplicate rows within each activity. The constructor loads all rows once into an
 * in-memory map from activity to rows. Every operation updates that map alongside the object
 * space, so later calls see earlier moves and deletions. Two rows for the same Visita are combined
 * when their nonzero values agree; rows that disagree count as conflicts and stay in place.
 * Changes go only to the object space, and nothing here commits them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Helpers
{
	public sealed class AtividadeMesclador
	{
		private readonly DevExpress.ExpressApp.IObjectSpace objectSpace;
		private readonly Dictionary<Atividade, List<VisitaAtividade>> linhas;

		public AtividadeMesclador(DevExpress.ExpressApp.IObjectSpace objectSpace)
		{
			this.objectSpace = objectSpace;
			// Rows with no Atividade are skipped, and rows created after construction are not seen
			// by this instance.
			this.linhas = objectSpace.GetObjects<VisitaAtividade>().Where(l => l.Atividade != null).GroupBy(l => l.Atividade).ToDictionary(g => g.Key, g => g.ToList());
		}

		public int QuantidadeDeLinhas(Atividade atividade)
		{
			return this.linhas.TryGetValue(atividade, out List<VisitaAtividade> lista) ? lista.Count : 0;
		}

		/// <summary>
		/// Dry run of Mesclar with the same matching and compatibility test that changes nothing;
		/// its last value is true when no conflict was found.
		/// </summary>
		public Resultado Simular(Atividade origem, Atividade destino)
		{
			// Merging an activity into itself does nothing and reports zero counts.
			if (ReferenceEquals(origem, destino))
				return new Resultado(0, 0, 0, false);

			int movidas = 0;
			int combinadas = 0;
			int conflitos = 0;

			var linhasDestino = this.Lista(destino);

			foreach (var linha in this.Lista(origem))
			{
				// Rows match by Visita, and a source row with no destination row for the same
				// visit is simply moved.
				var existente = linhasDestino.FirstOrDefault(l => l.Visita == linha.Visita);

				if (existente == null)
				{
					movidas++;
					continue;
				}

				if (Compativeis(linha, existente))
				{
					combinadas++;
				}
				else
				{
					conflitos++;
				}
			}

			return new Resultado(movidas, combinadas, conflitos, conflitos == 0);
		}

		public Resultado Mesclar(Atividade origem, Atividade destino)
		{
			if (ReferenceEquals(origem, destino))
				return new Resultado(0, 0, 0, false);

			int movidas = 0;
			int combinadas = 0;
			int conflitos = 0;

			var linhasDestino = this.Lista(destino);

			// Iterates a copy because moved rows are removed from the source list inside the loop.
			foreach (var linha in this.Lista(origem).ToList())
			{
				var existente = linhasDestino.FirstOrDefault(l => l.Visita == linha.Visita);

				if (existente == null)
				{
					// The row is reassigned and moved between cached lists so the map keeps
					// matching the objects.
					linha.Atividade = destino;
					this.Lista(origem).Remove(linha);
					linhasDestino.Add(linha);
					movidas++;
					continue;
				}

				if (Combinar(linha, existente))
				{
					this.Excluir(linha);
					combinadas++;
				}
				else
				{
					conflitos++;
				}
			}

			// The source is deleted only when every row was moved or combined; after any conflict
			// it is kept, deactivated and unlocked, still holding the conflicting rows.
			var origemExcluida = this.Lista(origem).Count == 0;

			if (origemExcluida)
			{
				this.objectSpace.Delete(origem);
			}
			else
			{
				origem.Ativo = false;
				origem.Bloqueado = false;
			}

			return new Resultado(movidas, combinadas, conflitos, origemExcluida);
		}

		public (int Combinadas, int Conflitos) UnirLinhasRepetidas()
		{
			int combinadas = 0;
			int conflitos = 0;

			foreach (var lista in this.linhas.Values)
			{
				foreach (var grupo in lista.GroupBy(l => l.Visita).Where(g => g.Count() > 1).ToList())
				{
					// The row with the most nonzero fields is kept, and ties go to the earliest in
					// list order because OrderByDescending is stable.
					var manter = grupo.OrderByDescending(Preenchimento).First();

					foreach (var linha in grupo.Where(l => l != manter))
					{
						if (Combinar(linha, manter))
						{
							this.Excluir(linha);
							combinadas++;
						}
						else
						{
							conflitos++;
						}
					}
				}
			}

			return (combinadas, conflitos);
		}

		private List<VisitaAtividade> Lista(Atividade atividade)
		{
			// Creates and stores an empty list on demand, so an activity with no rows can still
			// receive moved ones.
			if (!this.linhas.TryGetValue(atividade, out List<VisitaAtividade> lista))
				this.linhas[atividade] = lista = new List<VisitaAtividade>();

			return lista;
		}

		/// <summary>
		/// Removes the row from the list of its current activity before deleting it, keeping the
		/// map in step.
		/// </summary>
		private void Excluir(VisitaAtividade linha)
		{
			this.Lista(linha.Atividade).Remove(linha);
			this.objectSpace.Delete(linha);
		}

		private static int Preenchimento(VisitaAtividade l)
		{
			// Counts filled fields: values 5, 0, 2, 0 score 2 and beat a row scoring 1.
			return (l.Valor != 0 ? 1 : 0) + (l.Anterior != 0 ? 1 : 0) + (l.ValorSurdo != 0 ? 1 : 0) + (l.AnteriorSurdo != 0 ? 1 : 0);
		}

		private static bool Compativeis(VisitaAtividade origem, VisitaAtividade destino)
		{
			// Zero means no value and agrees with anything, while two nonzero values must be
			// within 0.0001; so 3 and 0 are compatible and 3 and 4 conflict.
			bool Compativel(double a, double b) => a == 0 || b == 0 || Math.Abs(a - b) < 0.0001;

			return Compativel(origem.Valor, destino.Valor)
				&& Compativel(origem.Anterior, destino.Anterior)
				&& Compativel(origem.ValorSurdo, destino.ValorSurdo)
				&& Compativel(origem.AnteriorSurdo, destino.AnteriorSurdo);
		}

		private static bool Combinar(VisitaAtividade origem, VisitaAtividade destino)
		{
			if (!Compativeis(origem, destino))
				return false;

			// Only the destination's zero fields are filled, so its existing values always win.
			if (destino.Valor == 0) destino.Valor = origem.Valor;
			if (destino.Anterior == 0) destino.Anterior = origem.Anterior;
			if (destino.ValorSurdo == 0) destino.ValorSurdo = origem.ValorSurdo;
			if (destino.AnteriorSurdo == 0) destino.AnteriorSurdo = origem.AnteriorSurdo;

			return true;
		}

		public sealed record Resultado(int Movidas, int Combinadas, int Conflitos, bool OrigemExcluida);
	}
}
