/*
 * A persisted midweek part of a visit. When first attached to a visit it numbers itself after the
 * visit's highest-numbered part and inherits that part's section. SecaoNumero and Posicao are
 * hidden computed values: the section as an integer, and the part's 1-based order within its own
 * section.
 */
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects
{
	[DefaultProperty("Tema")]
	[ImageName("BO_List")]
	[XafDisplayName("Parte do meio de semana")]
	[Persistent("VisitaPartesMeioSemana")]
	[CircuitoScope("Visita.Serie.Circuito.Ativo")]
	public class VisitaParteMeioSemana : BaseObject
	{
		public VisitaParteMeioSemana(Session session) : base(session) { }

		private Visita visita;
		[Association("Visita-PartesMeioSemana"), Browsable(false)]
		public Visita Visita
		{
			get
			{
				return visita;
			}
			set
			{
				// Auto-numbering runs only on a real user change. It is skipped while XPO loads or
				// saves, when the visit is cleared, or when SetPropertyValue reports no change.
				if (SetPropertyValue(nameof(Visita), ref visita, value) && !IsLoading && !IsSaving && value != null)
				{
					// Keeps any number already entered; only unnumbered parts (0) are assigned.
					if (Numero == 0)
					{
						// Excludes this part itself, because the association may already have
						// added it to the collection. For example, existing parts 1, 2 and 3 give
						// this part number 4 and part 3's section. With no other parts it gets 1
						// and Tesouros.
						var ultima = value.PartesMeioSemana.Where(p => p != this).OrderBy(p => p.Numero).LastOrDefault();
						Numero = (ultima?.Numero ?? 0) + 1;
						Secao = ultima?.Secao ?? SecaoMeioSemana.Tesouros;
					}
				}
			}
		}

		private SecaoMeioSemana secao;
		[XafDisplayName("Seção")]
		public SecaoMeioSemana Secao
		{
			get { return secao; }
			set { SetPropertyValue(nameof(Secao), ref secao, value); }
		}

		private int numero;
		[ToolTip("Número da parte na apostila")]
		[XafDisplayName("Nº")]
		public int Numero
		{
			get { return numero; }
			set { SetPropertyValue(nameof(Numero), ref numero, value); }
		}

		private string tema;
		[Size(500)]
		public string Tema
		{
			get { return tema; }
			set { SetPropertyValue(nameof(Tema), ref tema, value); }
		}

		private int duracao;
		[XafDisplayName("Minutos")]
		public int Duracao
		{
			get { return duracao; }
			set { SetPropertyValue(nameof(Duracao), ref duracao, value); }
		}

		[VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
		public int SecaoNumero
		{
			// Converts the enum to its underlying integer.
			get => Convert.ToInt32(Secao);
		}

		[VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
		public int Posicao
		{
			get
			{
				if (Visita != null)
				{
					// Filters to parts of the same section, orders them by Numero, and returns
					// this part's index plus one. For example, section parts numbered 5, 6 and 7
					// give the part numbered 6 a value of 2. If this part is not in the
					// collection, IndexOf gives -1, so the result is 0.
					return Visita.PartesMeioSemana.Where(p => p.Secao == Secao).OrderBy(p => p.Numero).ToList().IndexOf(this) + 1;
				}
				else
				{
					return 0;
				}
			}
		}
	}
}
