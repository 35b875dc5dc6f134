/*
 * Holds one set of contact details: two phones with their carriers, a WhatsApp flag, and a work
 * and a personal email. Both email fields are checked by the same regular expression, only when
 * saving. LinkWhatsApp derives a digits-only number from the first phone on every read, and
 * ToString shows the work email.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using CircuitManager.Module.Helpers;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace CircuitManager.Module.BusinessObjects;

[XafDisplayName("Contatos")]
[ImageName("BO_Phone")]
[DefaultProperty(nameof(Email))]
[Persistent("Contatos")]
[CircuitoGlobal]
public class Contato : BaseObject
{

    string operadora2;
    string operadora1;
    string emailPessoal;
    bool whatsApp;
    string email;
    string telefone1;
    string telefone2;
    public Contato(Session session) : base(session) { }
    public override void AfterConstruction() {
        base.AfterConstruction();
    }

    [Size(100)]
    public string Operadora1 {
        get { return operadora1; }
        set { SetPropertyValue(nameof(Operadora1), ref operadora1, value); }
    }

    [XafDisplayName("Telefone 1"), Size(20), ModelDefault("EditMask", "(99) 99999-9999")]
    public string Telefone1 {
        get { return telefone1; }
        set { SetPropertyValue(nameof(Telefone1), ref telefone1, value); }
    }

    public bool WhatsApp {
        get { return whatsApp; }
        set { SetPropertyValue(nameof(WhatsApp), ref whatsApp, value); }
    }

    /// <summary>
    /// Strips every non-digit from Telefone1, so "(81) 98765-4321" becomes "81987654321". Null or
    /// empty input returns null rather than an empty string. Neither the WhatsApp flag nor
    /// Telefone2 is consulted.
    /// </summary>
    [HideInUI((HideInUI)72)]
    public string LinkWhatsApp => string.IsNullOrEmpty(Telefone1) ? null : Regex.Replace(Telefone1, @"\D", string.Empty);

    [Size(100)]
    public string Operadora2 {
        get { return operadora2; }
        set { SetPropertyValue(nameof(Operadora2), ref operadora2, value); }
    }

    [XafDisplayName("Telefone 2"), Size(20), ModelDefault("EditMask", "(99) 99999-9999")]
    public string Telefone2 {
        get { return telefone2; }
        set { SetPropertyValue(nameof(Telefone2), ref telefone2, value); }
    }

    /// <summary>
    /// The rule runs in the Save context only, so an invalid address can be typed and kept in
    /// memory until the object is saved.
    /// </summary>
    [RuleRegularExpression("Contato.Email", context:DefaultContexts.Save, regularExpression:@"\b[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Z|a-z]{2,}\b", CustomMessageTemplate ="Email inválido!"), Size(-1)]
    public string Email {
        get { return email; }
        set { SetPropertyValue(nameof(Email), ref email, value); }
    }

    [RuleRegularExpression("Contato.EmailPessoal", context: DefaultContexts.Save, regularExpression: @"\b[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Z|a-z]{2,}\b", CustomMessageTemplate = "Email inválido!"), Size(-1)]
    public string EmailPessoal {
        get { return emailPessoal; }
        set { SetPropertyValue(nameof(EmailPessoal), ref emailPessoal, value); }
    }

    public override string ToString() {
        return Email;
    }
}
