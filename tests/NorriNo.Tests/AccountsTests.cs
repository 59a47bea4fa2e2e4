using NorriNo.Business;
using NorriNo.Droid.Business;
using NorriNo.Models;
using PelbeRa.Core.Models;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// Accounts: sign-in with the account chooser and the account kept across a restart, run through the
    /// screen; then AccountManager's current-account rules and the encrypted account store, in-process.
    /// </summary>
    [Collection("NorriNoApp")]
    public class AccountsTests
    {
        public AccountsTests()
        {
            InProcessApp.Start();
            // The head's application context, as the host program has it.
            if (Android.App.Application.Context == null)
                new Android.App.Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        }

        [Fact]
        public void TwoOrgUserPicksAnAccountAndStaysSignedInAfterARestart()
        {
            using var app = new AppHost();
            app.Screen("wait Forgot Your Password 60");
            var chooser = app.Screen("type username sam@multi.example", "type password multi1", "tap Sign In", "wait Select Account 30");
            Assert.Contains("Acme Builders", chooser);
            Assert.Contains("Easy Co", chooser);
            Assert.Contains("=== Clock In ===", app.Screen("tap Easy Co", "wait Clock In 30"));

            app.Restart();
            Assert.DoesNotContain("wait failed", app.Screen("wait Clock In 60"));
            app.AnswerUpdateLater();
            var menu = app.Screen("menu");
            Assert.Contains("Sam Shared", menu);
            Assert.Contains("easyco.norrino.com", menu);
        }

        static Account MakeAccount(Guid employee)
        {
            return new Account { OrgCon = new OrgCon { Employee = new Employee { Guid = employee } } };
        }

        [Fact]
        public void AccountManager_ReplacesAnAccountSignedInAgainAndNeverMakesADisabledOrUnknownOneCurrent()
        {
            var manager = AccountManager.Instance;
            var current = manager.CurrentAccount;
            Account a = MakeAccount(Guid.NewGuid()), again = MakeAccount(a.EmployeeGuid);
            manager.AddAccount(a);
            manager.AddAccount(again);
            Assert.Same(again, manager.GetAccount(a.EmployeeGuid));
            Assert.DoesNotContain(a, manager.GetAccountsList());

            manager.DisableAccount(again.EmployeeGuid);
            manager.SetCurrentAccount(again.EmployeeGuid);
            manager.SetCurrentAccount(Guid.NewGuid());
            Assert.True(again.Disabled);
            Assert.Same(current, manager.CurrentAccount);

            manager.RemoveAccount(again);
            Assert.DoesNotContain(again, manager.GetAccountsList());
            Assert.Throws<KeyNotFoundException>(() => manager.GetAccount(again.EmployeeGuid));
        }

        [Fact]
        public void AccountDataStore_ReadsBackWhatItSavedAndRefusesAFileThatNoLongerMatchesItsHmac()
        {
            var store = new AccountDataStore();
            var first = "{\"CurrentAccount\":null,\"Accounts\":{},\"note\":\"first save of the account data\"}";
            var second = first.Replace("first", "second");

            store.SaveAccountAsJSON(first);
            Assert.Equal(first, store.LoadAccountAsJSON());
            store.SaveAccountAsJSON(second);
            Assert.Equal(second, store.LoadAccountAsJSON());

            // A changed first block still decrypts (its padding is in the last block), to other text.
            var file = Path.Combine(Path.GetDirectoryName(Android.App.Application.Context.FilesDir.Path), "databases", "bort.mop");
            var bytes = File.ReadAllBytes(file);
            bytes[0] ^= 0x55;
            File.WriteAllBytes(file, bytes);
            Assert.Null(store.LoadAccountAsJSON());
        }
    }
}
