/*
 * Stores one login method, a provider name plus a provider user key, that belongs to an
 * ApplicationUser. It is the other side of the "User-LoginInfo" association. Password-provider
 * records are made read-only in the detail view once saved.
 */
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;

namespace CircuitManager.Module.BusinessObjects {
    /// <summary>
    /// With deferred deletion off, deleting a record removes its row instead of marking it deleted.
    /// </summary>
    [DeferredDeletion(false), Persistent("PermissionPolicyUserLoginInfo")]
    public class ApplicationUserLoginInfo : BaseObject, ISecurityUserLoginInfo {
        private ApplicationUser user;
        private string loginProviderName;
        private string providerUserKey;
        public ApplicationUserLoginInfo(Session session) : base(session) { }
        /// <summary>
        /// Creates a unique index over LoginProviderName and ProviderUserKey together. The same key
        /// may appear under different providers, but a duplicated pair is rejected.
        /// </summary>
        [Indexed("ProviderUserKey", Unique = true)]
        [Appearance("PasswordProvider", Enabled = false, Criteria = "!(IsNewObject(this)) and LoginProviderName == 'Password'", Context = "DetailView")]
        public string LoginProviderName {
            get { return loginProviderName; }
            set { SetPropertyValue(nameof(LoginProviderName), ref loginProviderName, value); }
        }
        /// <summary>
        /// Same lock for the key of a saved Password-provider record.
        /// </summary>
        [Appearance("PasswordProviderUserKey", Enabled = false, Criteria = "!(IsNewObject(this)) and LoginProviderName == 'Password'", Context = "DetailView")]
        public string ProviderUserKey {
            get { return providerUserKey; }
            set { SetPropertyValue(nameof(ProviderUserKey), ref providerUserKey, value); }
        }
        [Association("User-LoginInfo")]
        public ApplicationUser User {
            get { return user; }
            set { SetPropertyValue(nameof(User), ref user, value); }
        }
        /// <summary>
        /// Returns the typed user through the untyped interface member.
        /// </summary>
        object ISecurityUserLoginInfo.User => User;
    }
}
