/*
 * An XPO-persisted record stored in the "EscolaEstruturas" table. Each record describes one
 * student assignment in the school's structure: its unit, type, timing, scene, instructions and
 * notes. Every setter goes through SetPropertyValue, which raises change notification and marks
 * the object modified, so edits are saved with the session. Columns marked Size(100) are capped at
 * 100 characters. Those marked Unlimited map to unbounded text columns for long content.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.ESP
{
	[DefaultClassOptions()]
	[DefaultProperty(nameof(Designacao))]
	[ImageName("DifferentOddEvenPages")]
	[XafDisplayName("Estrutura da Escola")]
	[NavigationItem("Eventos/Escola de Pioneiros")]
	[Persistent("EscolaEstruturas")]
	public class EscolaEstrutura : BaseObject
	{
		/// <summary>
		/// XPO requires this session constructor to create and load instances inside a unit of
		/// work.
		/// </summary>
		public EscolaEstrutura(Session session) : base(session) { }

		/// <summary>
		/// Assignment kind shown as the object's default caption, per DefaultProperty.
		/// </summary>
		private StudentAssignments designacao;
		[XafDisplayName("Designação")]
		public StudentAssignments Designacao
		{
			get { return designacao; }
			set { SetPropertyValue(nameof(Designacao), ref designacao, value); }
		}

		private EscolaUnidade unidade;
		public EscolaUnidade Unidade
		{
			get { return unidade; }
			set { SetPropertyValue(nameof(Unidade), ref unidade, value); }
		}

		private string tipo;
		public string Tipo
		{
			get { return tipo; }
			set { SetPropertyValue(nameof(Tipo), ref tipo, value); }
		}

		private string tempo;
		[Size(100)]
		public string Tempo
		{
			get { return tempo; }
			set { SetPropertyValue(nameof(Tempo), ref tempo, value); }
		}

		private string cena;
		[Size(SizeAttribute.Unlimited)]
		public string Cena
		{
			get { return cena; }
			set { SetPropertyValue(nameof(Cena), ref cena, value); }
		}

		/// <summary>
		/// New records start with this preset version string. It persists unless a user overwrites
		/// it.
		/// </summary>
		private string versao = "11/23";
		[Size(100)]
		public string Versao
		{
			get { return versao; }
			set { SetPropertyValue(nameof(Versao), ref versao, value); }
		}

		private string instrucoes;
		[XafDisplayName("Instruções")]
		[Size(SizeAttribute.Unlimited)]
		public string Instrucoes
		{
			get { return instrucoes; }
			set { SetPropertyValue(nameof(Instrucoes), ref instrucoes, value); }
		}

		private string observacao;
		[XafDisplayName("Observação")]
		[Size(SizeAttribute.Unlimited)]
		public string Observacao
		{
			get { return observacao; }
			set { SetPropertyValue(nameof(Observacao), ref observacao, value); }
		}

		/// <summary>
		/// Flag the UI shows as "Mais designados".
		/// </summary>
		private bool mais;
		[XafDisplayName("Mais designados")]
		public bool Mais
		{
			get { return mais; }
			set { SetPropertyValue(nameof(Mais), ref mais, value); }
		}
	}
}
