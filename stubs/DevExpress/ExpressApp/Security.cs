// Stand-in for DevExpress XAF (DevExpress.ExpressApp.Security): the security strategy that logs a user on through the
// application's authentication and keeps who is logged on.
using DevExpress.ExpressApp.Security;

namespace DevExpress.ExpressApp
{
    public class SecurityStrategy : ISecurityStrategyBase
    {
        public SecurityStrategy(Type userType, Type roleType, AuthenticationBase authentication)
        {
            UserType = userType;
            RoleType = roleType;
            Authentication = authentication;
        }

        public Type UserType { get; }
        public Type RoleType { get; }
        public AuthenticationBase Authentication { get; }
        public object User { get; private set; }
        public object UserId { get; private set; }
        public string UserName => (User as IAuthenticationStandardUser)?.UserName;
        public bool IsAuthenticated => User != null;

        /// <summary>Asks the authentication for the user (it throws when the parameters are refused) and saves what it changed.</summary>
        public void Logon(IObjectSpace objectSpace)
        {
            object usuario = Authentication.Authenticate(objectSpace) ?? throw new AuthenticationException("", "Usuário ou senha inválidos.");
            objectSpace.CommitChanges();
            User = usuario;
            UserId = objectSpace.GetKeyValue(usuario);
        }

        public void Logoff()
        {
            Authentication.Logoff();
            User = null;
            UserId = null;
        }
    }

    public class AuthenticationException(string userName, string message) : Exception(message)
    {
        public string UserName { get; } = userName;
    }
}

namespace DevExpress.ExpressApp.Security
{
    public class SecurityStrategyComplex(Type userType, Type roleType, AuthenticationBase authentication) : SecurityStrategy(userType, roleType, authentication) { }
}
