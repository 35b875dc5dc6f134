using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace CircuitManager.Module.Security
{
    public class CircuitAuthentication : AuthenticationBase, IAuthenticationStandard
    {
        private CircuitLogonParameters customLogonParameters;
        private bool mostrarTela;
        private bool? pelaRede;

        /// <summary>
        /// Verifica se o login mais recente (desta sessão ou de uma das gravadas) foi com a conta do
        /// Windows desta máquina e com um circuito já escolhido. Se for, o sistema abre direto, sem usar
        /// o usuário e a senha. A conta vale por máquina.
        /// </summary>
        private bool PelaRede
        {
            get
            {
                if (!pelaRede.HasValue)
                {
                    // Any one of these skips the network path: the login form was requested, the
                    // stored account is not this Windows user, or no circuit is saved.
                    if (mostrarTela || !PreferenciasLogin.Rede || !PreferenciasLogin.Circuito.HasValue)
                        pelaRede = false;
                    else
                        pelaRede = PodeEntrarPelaRede?.Invoke();
                }
                // The result is cached until pelaRede is reset to null by Logoff, by Authenticate
                // or at the start of EntrarPelaRede, so the callback runs once per logon attempt.
                return pelaRede.GetValueOrDefault();
            }
        }

        /// <summary>
        /// O serviço de rede é de fora e a segurança é criada antes dele, então ele entra por aqui.
        /// Quando ainda não existe (sozinho ou fora da rede), cai no login com usuário e senha.
        /// </summary>
        public static Func<bool?> PodeEntrarPelaRede { get; set; }

        /// <summary>
        /// Verdadeiro enquanto o circuito está sendo trocado, para não abrir a tela de login de novo.
        /// </summary>
        public static bool TrocandoCircuito { get; set; }
        public CircuitAuthentication()
        {
            customLogonParameters = new CircuitLogonParameters();
        }

        public override void Logoff()
        {
            base.Logoff();
            customLogonParameters = new CircuitLogonParameters();
            // A normal logoff forces the login form next time; switching circuit does not.
            // TrocandoCircuito is cleared here, so it applies to a single logoff only.
            mostrarTela = !TrocandoCircuito;
            TrocandoCircuito = false;
            // Dropping the cache lets the next logon look at the saved preferences again.
            pelaRede = null;
        }

        public override void ClearSecuredLogonParameters()
        {
            // Clears the password and its repeated entry.
            customLogonParameters.Password = "";
            customLogonParameters.NewPassword = "";
            base.ClearSecuredLogonParameters();
        }

        public override object Authenticate(DevExpress.ExpressApp.IObjectSpace objectSpace)
        {
            // Checked first, so a remembered Windows login never reads the user name or password.
            if (PelaRede)
                return EntrarPelaRede(objectSpace);

            ApplicationUser user = null;

            // On first access the user and circuit are created from the form; there is no existing
            // user to check.
            if (AppInformation.FirstAccess)
            {
                // A zero Numero counts as not entered, just like an empty name.
                if (string.IsNullOrEmpty(customLogonParameters.NovoCircuito) || customLogonParameters.Numero == 0)
                    throw new UserFriendlyException("Circuito não informado corretamente. Por favor, verifique!");
                if (string.IsNullOrEmpty(customLogonParameters.UserName))
                    throw new UserFriendlyException("Você precisa informar um nome de usuário de sua escolha!");
                if (string.IsNullOrEmpty(customLogonParameters.Password))
                    throw new UserFriendlyException("Crie a senha que você pretende usar para acessar o sistema!");
                if (string.IsNullOrEmpty(customLogonParameters.NewPassword))
                    throw new UserFriendlyException("Repita a senha que você informou!");
                if (customLogonParameters.Password != customLogonParameters.NewPassword)
                    throw new UserFriendlyException("As senhas não conferem. Repita a mesma senha informada!");

                user = UpdaterUserHelper.CreateFirstUser(objectSpace, customLogonParameters.UserName, customLogonParameters.Password);
                var circuito = UpdaterUserHelper.CreateFirstCircuit(objectSpace, customLogonParameters.NovoCircuito, customLogonParameters.Numero);

                // The new circuit is activated once LembrarEntrada has saved it, so its SQL finds the row.
                LembrarEntrada(objectSpace, user, circuito, customLogonParameters.LoginRede);
                AtivarCircuito(objectSpace, circuito);
            }
            else
            {
                if (customLogonParameters.Circuito == null)
                    throw new UserFriendlyException("Circuito não informado. Por favor, verifique!");

                user = objectSpace.FirstOrDefault<ApplicationUser>(e => e.UserName == customLogonParameters.UserName);

                if (user == null)
                    throw new UserFriendlyException("Usuário informado não existe. Por favor, verifique!");
                // Kept separate from the missing-user message above, so the two failures can be
                // told apart.
                if (!user.ComparePassword(customLogonParameters.Password))
                    throw new UserFriendlyException("Usuário ou Senha não conferem. Por favor, verifique!");

                // The circuit is activated before the login is remembered, so the saved preference
                // points to the circuit now active.
                AtivarCircuito(objectSpace, customLogonParameters.Circuito);
                SetLastUserName(user.UserName);
                LembrarEntrada(objectSpace, user, customLogonParameters.Circuito, customLogonParameters.LoginRede);
            }

            // Both flags are reset only after a successful logon; any exception above leaves them
            // as they were.
            pelaRede = null;
            mostrarTela = false;
            return user;
        }

        /// <summary>
        /// Entra direto com a conta do Windows e o circuito gravado. Se o cadastro foi apagado, ou o
        /// circuito salvo não existe mais, avisa e mostra a tela de login.
        /// </summary>
        private ApplicationUser EntrarPelaRede(DevExpress.ExpressApp.IObjectSpace objectSpace)
        {
            // Reset first, so the next logon attempt evaluates the preference again whether or not
            // this one fails.
            pelaRede = null;
            var conta = PreferenciasLogin.ContaWindows;

            var associacao = objectSpace.FirstOrDefault<ApplicationUserLoginInfo>(i =>
                i.LoginProviderName == "Windows" && i.ProviderUserKey == conta);

            var user = associacao?.User;
            // Guid.Empty never reaches this lookup, because PreferenciasLogin.Circuito returns
            // null for it.
            var circuito = PreferenciasLogin.Circuito is Guid id ? objectSpace.GetObjectByKey<Circuito>(id) : null;

            // An inactive user is refused here, just like a missing user or circuit.
            if (user == null || !user.IsActive || circuito == null)
            {
                // Only the account is dropped and the circuit is kept, and mostrarTela is set, so
                // the next attempt opens the login form instead of repeating this failure.
                PreferenciasLogin.DesligarRede();
                mostrarTela = true;
                throw new UserFriendlyException("Não foi possível entrar com a conta do Windows. Abra o Circuit Manager de novo e entre com usuário e senha.");
            }

            AtivarCircuito(objectSpace, circuito);
            SetLastUserName(user.UserName);
            return user;
        }

        /// <summary>
        /// Marca o circuito como aberto e passa para ele as partes que ainda não tinham circuito. As
        /// alterações vão direto ao banco, fora das regras do XAF.
        /// </summary>
        private static void AtivarCircuito(IObjectSpace objectSpace, Circuito circuito)
        {
            AppInformation.CircuitoName = circuito.Descricao;
            AppInformation.CircuitoId = circuito.Oid;

            var s = ((XPObjectSpace)objectSpace).Session;
            // Partes with no circuit, not counting soft-deleted rows (GCRecord not null), are
            // moved to the circuit being opened.
            s.ExecuteNonQuery("UPDATE Partes SET Circuito = @p0 WHERE Circuito is null AND GCRecord is null", circuito.Oid, false);
            // Clearing every row first and then setting one leaves exactly one active circuit. The
            // two statements must stay in this order.
            s.ExecuteNonQuery("UPDATE Circuitos SET Ativo = @p0", false);
            // These statements run in the session directly, so objects already loaded in this
            // object space can still hold the old Ativo and Circuito values.
            s.ExecuteNonQuery("UPDATE Circuitos SET Ativo = @p0 WHERE Oid = @p1", true, circuito.Oid);
        }

        /// <summary>
        /// Associa a conta do Windows ao usuário, tirando a associação da conta quando o login entra
        /// com o nome e a senha, e grava as preferências do login.
        /// </summary>
        private static void LembrarEntrada(IObjectSpace objectSpace, ApplicationUser usuario, Circuito circuito, bool rede)
        {
            var conta = PreferenciasLogin.ContaWindows;
            var associacoes = objectSpace.GetObjects<ApplicationUserLoginInfo>()
                .Where(i => i.LoginProviderName == "Windows" && string.Equals(i.ProviderUserKey, conta, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // With rede off, every link of this Windows account is removed. With rede on, only
            // links to other users are removed, so one account maps to at most one user.
            foreach (var associacao in associacoes.Where(i => !rede || i.User != usuario))
                objectSpace.Delete(associacao);

            // The check uses the list read before the deletions, so an existing link to this user
            // is kept and not duplicated.
            if (rede && !associacoes.Any(i => i.User == usuario))
                ((ISecurityUserWithLoginInfo)usuario).CreateUserLoginInfo("Windows", conta);

            // Commits only when something changed, which on first access also saves the new user
            // and circuit.
            if (objectSpace.IsModified)
                objectSpace.CommitChanges();

            // Saves even when rede is false; the Conta is then cleared and only the circuit is
            // kept.
            PreferenciasLogin.Salvar(circuito.Oid, rede);
        }

        private static void SetLastUserName(string userName)
        {
            var logonParametersPath = System.IO.Path.Combine(Util.AppData(), "LogonParameters");
            string xmlContent = "\\UserName\t" + userName;
            // Overwrites the file with a single line each time, so only the last user name is
            // kept.
            System.IO.File.WriteAllLines(logonParametersPath, new List<string> { xmlContent });
        }

        public override void SetLogonParameters(object logonParameters)
        {
            customLogonParameters = (CircuitLogonParameters)logonParameters;
        }
        public override IList<System.Type> GetBusinessClasses()
        {
            return new Type[] { typeof(CircuitLogonParameters) };
        }
        public override bool AskLogonParametersViaUI
        {
            // When the network login applies, the login form is not asked for at all.
            get { return !PelaRede; }
        }
        public override object LogonParameters
        {
            get { return customLogonParameters; }
        }
        public override bool IsLogoffEnabled
        {
            get { return true; }
        }
    }

    [Serializable]
    [DomainComponent]
    [DisplayName("Login do Sistema")]
    [Appearance("HideNovoCircuitoAndNumero", AppearanceItemType = "ViewItem", TargetItems = "NovoCircuito;Numero;NewPassword", Criteria = "FirstAccess = False", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    [Appearance("HideCircuito", AppearanceItemType = "ViewItem", TargetItems = "Circuito", Criteria = "FirstAccess = True", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    public class CircuitLogonParameters : INotifyPropertyChanged, ISerializable
    {
        Circuito circuito;
        string password;
        string newPassword;
        string novoCircuito;
        int numero;
        string userName;
        bool loginRede;

        [Browsable(false)]
        public DevExpress.ExpressApp.XafApplication Application { get; set; }

        [ImmediatePostData()]
        public Circuito Circuito
        {
            get
            {
                return circuito;
            }
            set
            {
                // Reference comparison; setting the same object again raises no event.
                if (value == circuito)
                    return;
                circuito = value;
                OnPropertyChanged("Circuito");
            }
        }
        public string NovoCircuito
        {
            get
            {
                return novoCircuito;
            }
            set
            {
                // Compares the raw value before upper-casing, so the lower-case form of the stored
                // text still reassigns it and raises the event.
                if (novoCircuito == value)
                    return;
                novoCircuito = value?.ToUpper();
                OnPropertyChanged("NovoCircuito");
            }
        }

        [XafDisplayName("Número")]
        public int Numero
        {
            get
            {
                return numero;
            }
            set
            {
                if (numero == value)
                    return;
                numero = value;
                OnPropertyChanged("Numero");
            }
        }

        [HideInUI(HideInUI.All)]
        public bool FirstAccess
        {
            get
            {
                return AppInformation.FirstAccess;
            }
        }

        [XafDisplayName("Usuário")]
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (userName == value)
                    return;
                userName = value;
                OnPropertyChanged("UserName");
            }
        }
        [XafDisplayName("Senha")]
        [PasswordPropertyText(true)]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password == value)
                    return;
                password = value;
                OnPropertyChanged("Password");
            }
        }

        [XafDisplayName("Repetir Senha")]
        [PasswordPropertyText(true)]
        public string NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                // Unlike the other setters, this one always raises PropertyChanged, even for an
                // unchanged value.
                newPassword = value;
                OnPropertyChanged("NewPassword");
            }
        }

        /// <summary>
        /// Marcado, grava a conta do Windows com o login; desmarcado, tira a conta e pede o acesso
        /// de novo na próxima vez.
        /// </summary>
        [Browsable(false)]
        public bool LoginRede
        {
            get { return loginRede; }
            set
            {
                if (loginRede == value)
                    return;
                loginRede = value;
                OnPropertyChanged("LoginRede");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public CircuitLogonParameters()
        {

        }
        public CircuitLogonParameters(SerializationInfo info, StreamingContext context)
        {
            // An empty SerializationInfo leaves every field at its default.
            if (info.MemberCount > 0)
            {
                NovoCircuito = info.GetString("NovoCircuito");
                // Numero is stored as an int but read back as a string; if parsing fails, Numero
                // stays 0, which first access rejects.
                if (int.TryParse(info.GetString("Numero"), out int n))
                    Numero = n;
                UserName = info.GetString("UserName");
                Password = info.GetString("Password");
                NewPassword = info.GetString("NewPassword");
                // Circuito is never written in GetObjectData, so a restored instance has it as
                // null and must be chosen again.
                LoginRede = info.GetBoolean("LoginRede");
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region " ISerializable Members "
        [System.Security.SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NovoCircuito", NovoCircuito);
            info.AddValue("Numero", Numero);
            info.AddValue("UserName", UserName);
            info.AddValue("Password", Password);
            info.AddValue("NewPassword", NewPassword);
            info.AddValue("LoginRede", LoginRede);
        }
        #endregion
    }

    /// <summary>
    /// Guarda o que o login recorda da última vez: o circuito escolhido e se a entrada foi pela conta
    /// do Windows, separado pelo banco em uso.
    /// </summary>
    public static class PreferenciasLogin
    {
        /// <summary>
        /// A conexão com o banco que o login está usando, informada por quem inicia o programa.
        /// </summary>
        public static Func<string> BancoAtual { get; set; }

        /// <summary>
        /// Example: domain CORP and user ana give "CORP\ana". Comparisons with this value elsewhere
        /// ignore case.
        /// </summary>
        public static string ContaWindows => $"{Environment.UserDomainName}\\{Environment.UserName}";

        private static string Arquivo => System.IO.Path.Combine(Util.AppData(), "LoginRede.json");

        /// <summary>
        /// Only the first 16 hex characters (64 bits) of the SHA-256 are used. A null or blank
        /// connection gives the same key as any other blank one.
        /// </summary>
        private static string Chave => Convert.ToHexString(System.Security.Cryptography.SHA256
            .HashData(System.Text.Encoding.UTF8.GetBytes(IdentidadeDoBanco(BancoAtual?.Invoke()))))[..16];

        /// <summary>
        /// Identifica o banco pela conexão: a origem e a base de dados. Sem base (banco em arquivo),
        /// a origem vira o caminho completo. Uma conexão que não se consegue ler entra inteira.
        /// </summary>
        private static string IdentidadeDoBanco(string conexao)
        {
            // With no connection, every caller shares the same identity.
            if (string.IsNullOrWhiteSpace(conexao))
                return string.Empty;

            var partes = new System.Data.Common.DbConnectionStringBuilder();
            try
            {
                partes.ConnectionString = conexao;
            }
            catch (ArgumentException)
            {
                // A connection string that cannot be parsed is used whole, so any change to its
                // text gives a different key.
                return conexao;
            }

            // Takes the first alias that has a non-blank value, in the order given.
            string Valor(params string[] nomes) => nomes
                .Select(nome => partes.TryGetValue(nome, out var valor) ? valor?.ToString() : null)
                .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor));

            var origem = Valor("Data Source", "DataSource", "Server", "Address", "Addr");
            var base_ = Valor("Initial Catalog", "Database");
            if (origem == null)
                return conexao;

            // File databases have no catalog, so the full path lets "circ.db" and ".\circ.db" map
            // to the same key. If GetFullPath throws, the raw text is kept.
            if (base_ == null)
                try
                {
                    origem = System.IO.Path.GetFullPath(origem);
                }
                catch (Exception)
                {
                }
            // Example: "Server=srv\sql;Database=Circ" gives "SRV\SQL|CIRC". Case does not split
            // the same database into two keys.
            return $"{origem}|{base_}".ToUpperInvariant();
        }

        private static Dictionary<string, Preferencia> Ler()
        {
            try
            {
                return System.IO.File.Exists(Arquivo)
                    ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, Preferencia>>(System.IO.File.ReadAllText(Arquivo)) ?? new()
                    : new();
            }
            catch (Exception)
            {
                return new();
            }
        }

        private static void Gravar(Action<Preferencia> alterar)
        {
            // Reads, changes and writes the whole dictionary, so entries for other databases are
            // kept. Two processes writing at once can lose one change.
            var todas = Ler();
            if (!todas.TryGetValue(Chave, out var minha))
                todas[Chave] = minha = new();
            alterar(minha);
            try
            {
                System.IO.File.WriteAllText(Arquivo, System.Text.Json.JsonSerializer.Serialize(todas));
            }
            catch (System.IO.IOException) { }
        }

        /// <summary>
        /// Every property reads the file again; nothing is cached between calls.
        /// </summary>
        private static Preferencia Atual => Ler().GetValueOrDefault(Chave);

        public static Guid? Circuito =>
            Atual?.Circuito is { } id && id != Guid.Empty ? id : null;

        public static bool Rede =>
            string.Equals(Atual?.Conta, ContaWindows, StringComparison.OrdinalIgnoreCase);

        public static void Salvar(Guid circuito, bool rede) => Gravar(p =>
        {
            p.Circuito = circuito;
            p.Conta = rede ? ContaWindows : null;
        });

        /// <summary>
        /// Changes only the circuit and keeps the saved Conta.
        /// </summary>
        public static void DefinirCircuito(Guid circuito) => Gravar(p => p.Circuito = circuito);

        /// <summary>Tira só a conta e guarda o circuito, para a rede não abrir de novo neste momento.</summary>
        public static void DesligarRede() => Gravar(p => p.Conta = null);

        /// <summary>
        /// O que o login recorda da última vez, separado dentro do arquivo pelo banco em uso.
        /// </summary>
        public sealed class Preferencia
        {
            public Guid Circuito { get; set; }
            public string Conta { get; set; }
        }
    }
}
