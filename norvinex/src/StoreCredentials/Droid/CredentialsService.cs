/*
 * Android implementation of ICredentialsService that keeps a Xamarin.Auth account under the
 * service name App.AppName, with the password in the account's Password property; the assembly
 * Dependency attribute lets DependencyService.Get return it.
 */
using System.Linq;

using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using norvinex.Droid;
using norvinex;
using StoreCredentials.Droid;

[assembly: Dependency(typeof(CredentialsService))]

namespace StoreCredentials.Droid
{
    public class CredentialsService : ICredentialsService
    {
        public string UserName
        {
            get
            {
                // Reads the first stored account on each access; returns null when nothing is
                // saved.
                var account = AccountStore.Create(Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                return (account != null) ? account.Username : null;
            }
        }
        public string Password
        {
            get
            {
                var account = AccountStore.Create(Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
                return (account != null) ? account.Properties["Password"] : null;
            }
        }

        public void SaveCredentials(string userName, string password)
        {
            // Blank or whitespace values are ignored without any error, so nothing is saved for
            // them.
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
            {
                var account = new Account
                {
                    Username = userName
                };
                account.Properties.Add("Password", password);
                AccountStore.Create(Forms.Context).Save(account, App.AppName);
            }
        }

        public void DeleteCredentials()
        {
            // Deletes only the first account found and does nothing when none is stored.
            var account = AccountStore.Create(Forms.Context).FindAccountsForService(App.AppName).FirstOrDefault();
            if (account != null)
                AccountStore.Create(Forms.Context).Delete(account, App.AppName);
        }

        public bool DoCredentialsExist()
        {
            // True when at least one account exists under App.AppName.
            if (!AccountStore.Create(Forms.Context).FindAccountsForService(App.AppName).Any())
                return false;
            else
                return true;
        }
    }
}
