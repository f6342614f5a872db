using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using TalviTec.SymeDor.Subscription.Authorize.AuthToken;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Configuration;
using TalviTec.SymeDor.Subscription.Security;
using Tests.Shared;
using Xunit;
using Manager = TalviTec.SymeDor.Subscription.AuthorizationManager.AuthorizationManager;

namespace TalviTec.Tests
{
    /// <summary>Starts the refusing sign-in stand-in and points the library at it before its singletons load.</summary>
    public sealed class SigninServerFixture : IDisposable
    {
        private const string AppConfigKey = "Software\\DRAVONOR\\MPM3\\Subscription\\AppConfig";

        public PythonStub Server { get; } = new PythonStub("signin_server.py");

        public SigninServerFixture()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppConfigKey))
            {
                key.SetValue("ServerUrl", Server.Url);
            }
        }

        public void Dispose()
        {
            // Passing false makes the delete do nothing when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(AppConfigKey, false);
            Server.Dispose();
        }
    }

    public class PriroRioTests : IClassFixture<SigninServerFixture>, IDisposable
    {
        private const string Challenge = "123456789012345678901234567890";
        private readonly PriroRio.PriroRio priroRio = new PriroRio.PriroRio();

        /// <summary>
        /// Taking the fixture makes xUnit build it, and so write the stub URL, before this class is
        /// constructed; one instance serves every test in the class.
        /// </summary>
        public PriroRioTests(SigninServerFixture fixture)
        {
            UserConfigRegHandler.Instance.ClearTokenInfo();
        }

        public void Dispose() => UserConfigRegHandler.Instance.ClearTokenInfo();

        private static void SaveRefreshToken(string token)
        {
            // The token is encrypted before storing, and only a refresh token is set, so no access
            // token exists afterwards.
            UserConfigRegHandler.Instance.TokenInfo = TokenInfo.FromRefreshToken(CryptoToken.EncryptToken(token));
            UserConfigRegHandler.Instance.save();
            UserConfigRegHandler.Instance.save_id();
        }

        /// <summary>The number a successful reply carries, read back as getSendString writes it.</summary>
        private static int Decode(string reply)
        {
            var d = reply.Select(c => c - '0').ToArray();
            // The digits at indexes 22 and 25 locate the pairs: if d[22] is 3, the thousands and
            // hundreds digits sit at indexes 6 and 7, and d[25] finds the tens and ones the same
            // way.
            return d[d[22] * 2] * 1000 + d[d[22] * 2 + 1] * 100 + d[d[25] * 2] * 10 + d[d[25] * 2 + 1];
        }

        [Fact]
        public void MalformedChallengeGetsRandomDigitsAtOnce()
        {
            // A five-digit challenge is malformed, so the reply is thirty random digits and a
            // second call differs.
            var reply = priroRio.CheckDwCal("12345", 0, false, false);

            Assert.Equal(30, reply.Length);
            Assert.True(reply.All(char.IsDigit));
            Assert.NotEqual(reply, priroRio.CheckDwCal("12345", 0, false, false));
        }

        [Fact]
        public void CheckWithoutSavedSignInFailsWithoutDialog()
        {
            var shown = 0;
            // The handler is removed in finally because Manager.Instance outlives this test.
            Manager.LoginWindowShowingEventHandler handler = (s, e) => shown++;
            Manager.Instance.LoginWindowShowing += handler;
            try
            {
                // 9023 is what the challenge asks to be echoed; a random reply carries it once in 10^4.
                var replies = new[] { priroRio.CheckDwCal(Challenge, 0, true, false), priroRio.CheckDwCal(Challenge, 0, true, false) };

                Assert.All(replies, r => Assert.Equal(30, r.Length));
                // With two replies the test fails only if both happen to carry 9023.
                Assert.Contains(replies, r => Decode(r) != 9023);
                Assert.Equal(0, shown);
            }
            finally
            {
                Manager.Instance.LoginWindowShowing -= handler;
            }
        }

        [Fact]
        public void LoginWithRefusedRefreshTokenOpensDialogAndUserCancels()
        {
            SaveRefreshToken("rt-refused");
            var shown = 0;
            Manager.LoginWindowShowingEventHandler handler = (s, e) =>
            {
                shown++;
                // The user closes the dialog once it is up.
                Task.Run(() =>
                {
                    // The event fires before the dialog is visible, so a task polls up to 300
                    // times at 100 ms for a visible form and closes it on that form's own thread.
                    for (var i = 0; i < 300; i++)
                    {
                        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                        if (form != null)
                        {
                            form.BeginInvoke(new Action(form.Close));
                            return;
                        }
                        Thread.Sleep(100);
                    }
                });
            };
            Manager.Instance.LoginWindowShowing += handler;
            try
            {
                Assert.Equal(AuthorizationError.LoginCancel, priroRio.Login(0));
                Assert.Equal(1, shown);
            }
            finally
            {
                Manager.Instance.LoginWindowShowing -= handler;
            }
        }

        [Fact]
        public void AuthorizeDateAndTokenFollowSavedStateAndClear()
        {
            Assert.Equal("", priroRio.GetAuthorizeDate());

            SaveRefreshToken("rt-saved");
            var date = DateTime.Parse(priroRio.GetAuthorizeDate());
            // The date appears once a refresh token is saved; the access token stays empty because
            // none was saved.
            Assert.Equal(DateTime.Today, date.Date);
            Assert.Equal("", priroRio.GetAccessToken());

            priroRio.ClearSaveInfo();
            Assert.Equal("", priroRio.GetAuthorizeDate());
            // Reloading from the registry shows the persisted token was removed, not only the
            // in-memory copy.
            UserConfigRegHandler.Instance.load();
            Assert.Null(UserConfigRegHandler.Instance.TokenInfo);
        }
    }
}
