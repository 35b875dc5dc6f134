/*
 * Defines two XPO persistent classes: Modulo, mapped to table "Modulos", and Secao, mapped to
 * "Secoes". They are joined one-to-many by the "Modulo-Secoes" association. Each records a name,
 * an unlimited description and a Concluido flag, and Secao also holds Hash and Link strings kept
 * out of every view. All setters go through SetPropertyValue, so the session sees each change and
 * raises property-change notices. The two completion flags are independent, and nothing here
 * derives one from the other.
 */
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.EAD
{
    [DefaultProperty(nameof(Nome))]

    [ImageName("Security_Assistance"), NavigationItem("Pessoal")]
    [XafDisplayName("Módulos")]
    [Persistent("Modulos")]
    public class Modulo : BaseObject
    {
        bool concluido;
        string nome;
        string descricao;

        public Modulo(Session session) : base(session) 
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Size(100) caps the stored column at 100 characters, while SizeAttribute.Unlimited on
        /// Descricao maps to an unbounded text column instead.
        /// </summary>
        [Size(100)]
        public string Nome 
        {
            get => nome;
            set => SetPropertyValue(nameof(Nome), ref nome, value);
        }

        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("Descrição")]
        public string Descricao 
        {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }

        /// <summary>
        /// This is the many side of "Modulo-Secoes". XPO pairs it with Secao.Modulo by the shared
        /// association name, so setting a section's Modulo also places that section in this
        /// collection.
        /// </summary>
        [Association("Modulo-Secoes")]
        public XPCollection<Secao> Secoes
        {
            get => GetCollection<Secao>(nameof(Secoes));
        }

        [XafDisplayName("Concluído")]
        public bool Concluido 
        {
            get => concluido;
            set => SetPropertyValue(nameof(Concluido), ref concluido, value);
        }
    }

    [DefaultProperty(nameof(Nome))]
    
    [ImageName("FunctionsInformation")]
    [XafDisplayName("Módulos")]
    [Persistent("Secoes")]
    public class Secao : BaseObject
    {
        bool concluido;

        string link;
        string hash;
        string nome;
        string descricao;
        Modulo modulo;

        public Secao(Session session) : base(session) 
        {
        }

        /// <summary>
        /// This is the one side of the same association, so assigning a Modulo here moves the
        /// section between Secoes collections.
        /// </summary>
        [Association("Modulo-Secoes")]
        public Modulo Modulo
        {
            get => modulo;
            set => SetPropertyValue(nameof(Modulo), ref modulo, value);
        }

        [Size(100)]
        public string Nome 
        {
            get => nome;
            set => SetPropertyValue(nameof(Nome), ref nome, value);
        }

        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("Descrição")]
        public string Descricao 
        {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }

        [XafDisplayName("Concluído")]
        public bool Concluido 
        {
            get => concluido;
            set => SetPropertyValue(nameof(Concluido), ref concluido, value);
        }

        /// <summary>
        /// HideInUI.All keeps Hash and Link out of detail and list views, but they can still be
        /// read and written from code.
        /// </summary>
        [HideInUI(HideInUI.All), Size(100)]
        public string Hash { get => hash; set => SetPropertyValue(nameof(Hash), ref hash, value); }


        [HideInUI(HideInUI.All), Size(100)]
        public string Link { get => link; set => SetPropertyValue(nameof(Link), ref link, value); }
    }
}
