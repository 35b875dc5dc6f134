using System;
using System.Drawing;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;

namespace CircuitManager.Helpers
{
	/// <summary>
	/// A foto e o subtítulo de uma pessoa nos cartões. O arquivo da foto é resolvido por
	/// <see cref="FotoPessoa"/>; o subtítulo descreve a pessoa conforme a linha e o membro
	/// em que ela aparece.
	/// </summary>
	public sealed record PessoaVisual(string Nome, string ArquivoFoto, string Subtitulo)
	{
		/// <summary>Se o tipo da linha é uma pessoa.</summary>
		public static bool EhPessoa(Type tipo) =>
			typeof(Irmao).IsAssignableFrom(tipo) || typeof(CongressoPessoa).IsAssignableFrom(tipo);

		/// <summary>
		/// Returns an image of size tamanho, resolved from the name and the photo file.
		/// </summary>
		public Image Foto(int tamanho) => FotoPessoa.Obter(Nome, ArquivoFoto, tamanho);

		/// <summary>
		/// Returns null for any object that is neither Irmao nor CongressoPessoa. A null membro
		/// leaves the subtitle null.
		/// </summary>
		public static PessoaVisual De(object pessoa, Type tipoLinha, string membro) =>
			pessoa switch
			{
				Irmao irmao => new PessoaVisual(irmao.Nome, FotoPessoa.Arquivo(irmao), membro == null ? null : Contexto(irmao, tipoLinha, membro)),
				CongressoPessoa p => new PessoaVisual(p.Nome, FotoPessoa.Arquivo(p), membro == null ? null : Contexto(p)),
				_ => null
			};

		/// <summary>Os trechos presentes, na ordem de uma sentença, separados por ponto.</summary>
		private static string Juntar(params string[] partes) =>
			string.Join(" · ", Array.FindAll(partes, p => !string.IsNullOrWhiteSpace(p)));

		/// <summary>
		/// The first role that applies wins, in this order. For the circuit overseer's household,
		/// Irma tells the wife apart from the overseer.
		/// </summary>
		private static string Funcao(Irmao irmao) =>
			irmao.Origem == OrigemPessoa.Viajante ? (irmao.Irma ? "Esposa do sup. de circuito" : "Sup. de circuito")
			: irmao.Anciao ? "Ancião"
			: irmao.Servo ? "Servo ministerial"
			: irmao.PioneiroEspecial ? "Pioneiro especial"
			: irmao.Pioneiro ? "Pioneiro"
			: null;

		/// <summary>
		/// A linha de contexto de uma pessoa numa linha da programação: na designação, a função,
		/// a avaliação e a congregação; no departamento, o departamento da espécie do evento;
		/// na turma da escola, se é casado; no resto, a função e a congregação.
		/// </summary>
		private static string Contexto(Irmao irmao, Type tipoLinha, string membro)
		{
			string linha = tipoLinha?.Name;
			// The circuit overseer's wife is shown without a congregation.
			string congregacao = irmao.Origem == OrigemPessoa.Viajante ? null : irmao.CongregacaoNome;

			// Designation rows show the role, or "Orador" for an assembly speaker, then the rating
			// and the congregation.
			if (membro == "Designado" || membro == "Substituto" || linha?.Contains("Designacao") == true)
				return Juntar(irmao.OradorAssembleia ? "Orador" : Funcao(irmao), string.IsNullOrWhiteSpace(irmao.Avaliacao) ? null : $"Avaliação {irmao.Avaliacao}", congregacao);

			if (linha?.Contains("Departamento") == true || linha?.Contains("Ajudante") == true
				|| membro == "SupAssembleia" || membro == "Ajudante")
			{
				// Um irmão pode servir nas duas espécies -- a do congresso vem à frente na linha
				// de congresso e a da assembleia nas demais.
				var departamento = tipoLinha?.Namespace?.EndsWith("Congressos") == true
					? irmao.DepartamentoCongresso ?? irmao.DepartamentoAssembleia
					: irmao.DepartamentoAssembleia ?? irmao.DepartamentoCongresso;

				return Juntar(departamento is null ? Funcao(irmao) : $"Depto. {departamento.Descricao}", congregacao);
			}

			// A null tipoLinha makes IsAssignableFrom false, so the row falls through to the
			// generic subtitle.
			if (typeof(Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReinoTurmaAluno).IsAssignableFrom(tipoLinha))
				return Juntar(Funcao(irmao), irmao.PessoaConjuge is not null ? "casado" : null, congregacao);

			return Juntar(Funcao(irmao) ?? (irmao.Irma ? "Irmã" : null), congregacao);
		}

		private static string Contexto(CongressoPessoa p) =>
			Juntar(p.Orador ? "Orador" : null, p.SupCircuito ? "Sup. de circuito" : p.Anciao ? "Ancião" : p.Servo ? "Servo ministerial" : null, p.Betelita ? "Betelita" : null, p.Visitante ? "Visitante" : null, p.Congregacao);
	}
}
