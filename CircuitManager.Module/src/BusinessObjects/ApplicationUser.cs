/*
 * Defines the application's security user, stored in the parent user table. It also keeps the
 * per-provider login records. CreateUserLoginInfo builds a new login record in the same Session
 * and links it to this user. Saving that record is left to the caller's commit.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects {
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DefaultProperty("UserName")]
    [CircuitoGlobal()]
    public class ApplicationUser : PermissionPolicyUser, ISecurityUserWithLoginInfo, IOAuthSecurityUser {
		public ApplicationUser(Session session): base(session) { }
        /// <summary>
        /// Aggregated: the login records are treated as part of the user, so they are deleted with
        /// the user.
        /// </summary>
        [Browsable(false)]
        [Aggregated, Association("User-LoginInfo")]
        public XPCollection<ApplicationUserLoginInfo> LoginInfo {
            get { return GetCollection<ApplicationUserLoginInfo>(nameof(LoginInfo)); }
        }

        /// <summary>
        /// Exposes the login records through the interface type that the OAuth security code
        /// expects.
        /// </summary>
        IEnumerable<ISecurityUserLoginInfo> IOAuthSecurityUser.UserLogins => LoginInfo.OfType<ISecurityUserLoginInfo>();

        ISecurityUserLoginInfo ISecurityUserWithLoginInfo.CreateUserLoginInfo(string loginProviderName, string providerUserKey) {
            // Created in this user's Session, so it is saved together with the user on the next
            // commit.
            ApplicationUserLoginInfo result = new ApplicationUserLoginInfo(Session);
            result.LoginProviderName = loginProviderName;
            result.ProviderUserKey = providerUserKey;
            result.User = this;
            return result;
        }
    }
}
