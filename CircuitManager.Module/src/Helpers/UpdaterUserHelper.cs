/*
 * Seeds an empty database. GetFirstAccess reports whether no ApplicationUser exists yet.
 * CreateFirstUser adds the first user with password login and an administrative "Viajante" role,
 * and CreateFirstCircuit adds the first Circuito with one Parte. Each creator returns null and
 * creates nothing once objects of its type already exist, so a repeated call adds no duplicates.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Helpers;

public class UpdaterUserHelper
{
    public static bool GetFirstAccess(IObjectSpace objectSpace)
    {
        return objectSpace.GetObjectsCount(typeof(ApplicationUser), null) == 0;  
    }

    /// <summary>
    /// The user is committed before its login info is created, and that login info is keyed by the
    /// user's key string. The role is then found or created by name, marked administrative and
    /// assigned, and a second commit saves this.
    /// </summary>
    public static ApplicationUser CreateFirstUser(IObjectSpace objectSpace, string userName, string password)
    {
        if (objectSpace.GetObjectsCount(typeof(ApplicationUser), null) == 0)
        {
            var userAdmin = objectSpace.FirstOrDefault<ApplicationUser>(u => u.UserName == userName);

            if (userAdmin == null)
            {
                userAdmin = objectSpace.CreateObject<ApplicationUser>();
                userAdmin.UserName = userName;

                userAdmin.ChangePasswordOnFirstLogon = false;

                userAdmin.SetPassword(password);
                objectSpace.CommitChanges(); //This line persists created object(s).
                ((ISecurityUserWithLoginInfo)userAdmin).CreateUserLoginInfo(SecurityDefaults.PasswordAuthentication, 
                    objectSpace.GetKeyValueAsString(userAdmin));
            }

            var roleAdmin = objectSpace.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Viajante");
            if (roleAdmin == null)
            {
                roleAdmin = objectSpace.CreateObject<PermissionPolicyRole>();
                roleAdmin.Name = "Viajante";              
            }
            // This is set even on a role that already exists, so a "Viajante" role found in the
            // database also becomes administrative.
            roleAdmin.IsAdministrative = true;

            userAdmin.Roles.Add(roleAdmin);
            objectSpace.CommitChanges(); //This line persists created object(s).

            return userAdmin;
        }     
        return null;
    }

    /// <summary>
    /// The single Parte takes the circuit description with " A" appended and is committed together
    /// with the circuit in one CommitChanges.
    /// </summary>
    public static Circuito CreateFirstCircuit(IObjectSpace objectSpace, string newCircuit, int number)
    {
        if (objectSpace.GetObjectsCount(typeof(Circuito), null) == 0)
        {
            Circuito circuito = objectSpace.CreateObject<Circuito>();
            circuito.Numero = number;
            circuito.Estado = newCircuit;

            Parte parte = objectSpace.CreateObject<Parte>();
            parte.Circuito = circuito;
            parte.Descricao = circuito.Descricao + " A";

            objectSpace.CommitChanges(); //This line persists created object(s).     
            return circuito;
        }
        return null;
    }
}
