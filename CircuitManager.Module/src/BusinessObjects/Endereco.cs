/*
 * Stores a postal address as separate, length-capped text fields, with an edit mask on CEP.
 * Congregacao creates one for each new congregation and owns it through an aggregated reference.
 * ToString joins only the neighborhood and city.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using CircuitManager.Module.Helpers;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[XafDisplayName("Endereço")]
[ImageName("CustomerQuickLocations")]
[DefaultProperty("Email")]
[Persistent("Enderecos")]
[CircuitoGlobal]
public class Endereco : BaseObject
{
    string bairro;
    string uF;
    string cidade;
    string cEP;
    string enderecoNumero;
    string complemento;
    string logradouro;
    public Endereco(Session session) : base(session) { }

    [Size(100)]
    public string Logradouro {
        get { return logradouro; }
        set { SetPropertyValue(nameof(Logradouro), ref logradouro, value); }
    }

    [Size(100)]
    public string Complemento {
        get { return complemento; }
        set { SetPropertyValue(nameof(Complemento), ref complemento, value); }
    }

    [XafDisplayName("Número"), Size(100)]
    public string EnderecoNumero {
        get { return enderecoNumero; }
        set { SetPropertyValue(nameof(EnderecoNumero), ref enderecoNumero, value); }
    }

    [Size(100)]
    public string Bairro {
        get { return bairro; }
        set { SetPropertyValue(nameof(Bairro), ref bairro, value); }
    }

    [Size(100)]
    public string Cidade {
        get { return cidade; }
        set { SetPropertyValue(nameof(Cidade), ref cidade, value); }
    }

    [Size(100)]
    public string UF {
        get { return uF; }
        set { SetPropertyValue(nameof(UF), ref uF, value); }
    }

    /// <summary>
    /// The mask has 10 characters including separators, the same as the Size(10) column limit.
    /// </summary>
    [Size(10), ModelDefault("EditMask", "00.000-000")]
    public string CEP {
        get { return cEP; }
        set { SetPropertyValue(nameof(CEP), ref cEP, value); }
    }

    /// <summary>
    /// String concatenation treats null as empty, so Bairro "Centro" and Cidade "Recife" give
    /// "Centro, Recife", and a missing Bairro gives ", Recife".
    /// </summary>
    public override string ToString() {
        return $"{Bairro + ", " + Cidade}";
    }
}
