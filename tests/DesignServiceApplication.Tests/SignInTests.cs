/*
 * Covers the plug-in's sign-in and its HTTP sender. Signing in with the settings-page credentials
 * stores a token, a location and a credentials hash in the host's settings store. Wrong or empty
 * credentials store nothing, sign-out clears all three, and a stale token is renewed so the call
 * still succeeds. Changed credentials make the stored results unavailable. The sender cases feed
 * canned answers through a handler instead of the network and check the code and message of the
 * SendingException each answer becomes, and that a cancel while reading surfaces as cancellation.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.HttpServices;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DesignServiceApplication.Tests
{
    [Collection("Plugin")]
    public class SignInTests
    {
        private readonly PluginFixture _fixture;

        public SignInTests(PluginFixture fixture) => _fixture = fixture;

        private string Stored(string key) => _fixture.Host.Settings.GetValue(key);

        /// <summary>
        /// Builds a provider for this one call and disposes it once sign-in finishes. The result is
        /// a message string, such as LoginDone on success.
        /// </summary>
        private async Task<string> SignIn()
        {
            using (var serviceProvider = _fixture.NewServiceProvider())
                return await serviceProvider.Provider.GetService<IDesignServiceAuthentication>().SignIn();
        }

        private void SignOut()
        {
            using (var serviceProvider = _fixture.NewServiceProvider())
                Assert.Equal(ResourceStrings.LogoutDone, serviceProvider.Provider.GetService<IDesignServiceAuthentication>().SignOut());
        }

        [Fact]
        public async Task SignInStoresTokenLocationAndHash()
        {
            _fixture.EnterCredentials();
            Assert.Equal(ResourceStrings.LoginDone, await SignIn());
            Assert.False(string.IsNullOrEmpty(Stored(Consts.OptionKeyToken)));
            Assert.Equal("location-1", Stored(Consts.OptionKeyLocation));
            Assert.False(string.IsNullOrEmpty(Stored(Consts.OptionKeyLastCredentialsHash)));
        }

        [Fact]
        public async Task WrongOrMissingCredentialsAreRefusedAndNothingIsStored()
        {
            // Signs out first, so no token left by an earlier test is still stored when the Null
            // checks run.
            SignOut();
            _fixture.EnterCredentials(password: "wrong");
            Assert.Equal(ResourceStrings.IncorrectCredentialsMessage, await SignIn());
            Assert.Null(Stored(Consts.OptionKeyToken));

            // Setting the field's Value directly skips validation and leaves the password empty
            // for sign-in to refuse.
            _fixture.Host.Settings.Fields[1].Value = null;
            Assert.Equal(ResourceStrings.SomeFieldsAreEmptyMessage, await SignIn());
            Assert.Null(Stored(Consts.OptionKeyToken));
            // Puts the right credentials back, because later tests share the fixture.
            _fixture.EnterCredentials();
        }

        [Fact]
        public async Task SignOutClearsWhatSignInStored()
        {
            _fixture.EnterCredentials();
            await SignIn();
            SignOut();
            Assert.Null(Stored(Consts.OptionKeyToken));
            Assert.Null(Stored(Consts.OptionKeyLocation));
            Assert.Null(Stored(Consts.OptionKeyLastCredentialsHash));
        }

        [Fact]
        public async Task StaleStoredTokenIsRenewedOnceAndTheCallGoesThrough()
        {
            _fixture.EnterCredentials();
            Utilities.SaveAuthResults(Utilities.GetAuthCredentials(), new AuthenticationResults("stale", "location-1"));
            using (var serviceProvider = _fixture.NewServiceProvider())
                await serviceProvider.Provider.GetService<IOrdersQuery>().GetLinksForOrders("location-1");
            Assert.NotEqual("stale", Stored(Consts.OptionKeyToken));
            Assert.Contains("GET /api/dental_system/v1/orders?status=ready_for_download -> 401", _fixture.Requests);
            Assert.Contains("GET /api/dental_system/v1/orders?status=ready_for_download -> 200", _fixture.Requests);
        }

        [Fact]
        public async Task ChangedPasswordMakesTheStoredResultsUnused()
        {
            _fixture.EnterCredentials();
            await SignIn();
            Assert.NotNull(Utilities.GetAuthResults());
            // The stored results are tied to the credentials they were obtained with: after the
            // password changes, GetAuthResults returns null.
            _fixture.EnterCredentials(password: "changed");
            Assert.Null(Utilities.GetAuthResults());
            _fixture.EnterCredentials();
        }

        /// <summary>
        /// An error status with a JSON body gives the body's status and its error text. A success
        /// status with the same body gives that status and the message text instead. A body that is
        /// not JSON gives 500, and an empty body gives 204 with a fixed text. A null expected
        /// message skips the message check.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.BadRequest, "{\"status\": 42, \"error\": \"Refused\", \"message\": \"Order refused\"}", 42, "Refused")]
        [InlineData(HttpStatusCode.OK, "{\"status\": 43, \"error\": \"Refused\", \"message\": \"Order refused\"}", 43, "Order refused")]
        [InlineData(HttpStatusCode.OK, "not json", 500, null)]
        [InlineData(HttpStatusCode.OK, "", 204, "The design service sent an empty answer.")]
        public async Task HttpSenderTurnsErrorAnswersIntoSendingException(HttpStatusCode code, string body, int expectedCode, string expectedMessage)
        {
            var sender = new HttpSender(new HttpClient(new CannedHandler(code, body)));
            var e = await Assert.ThrowsAsync<SendingException>(() =>
                sender.SendRequestAndParseResponse(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/"), "test"));
            Assert.Equal(expectedCode, e.ExceptionCode);
            if (expectedMessage != null) Assert.Equal(expectedMessage, e.Message);
        }

        [Fact]
        public async Task HttpSenderLetsACancelWhileTheAnswerIsReadThroughAsCancellation()
        {
            var cancellation = new CancellationTokenSource();
            // The handler cancels the token while answering, so the cancel lands after sending,
            // while the answer is read. ThrowsAnyAsync also accepts TaskCanceledException, which
            // derives from OperationCanceledException.
            var sender = new HttpSender(new HttpClient(new CannedHandler(HttpStatusCode.OK, "{}", cancellation)));
            await Assert.ThrowsAnyAsync<System.OperationCanceledException>(() =>
                sender.SendRequestAndParseResponse(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/"), "test", cancellation.Token));
        }

        /// <summary>
        /// Answers every request with a fixed status and a UTF-8 body without any network, and can
        /// cancel a token first.
        /// </summary>
        private class CannedHandler : HttpMessageHandler
        {
            private readonly HttpStatusCode _code;
            private readonly string _body;
            private readonly CancellationTokenSource _cancelOnAnswer;

            public CannedHandler(HttpStatusCode code, string body, CancellationTokenSource cancelOnAnswer = null)
            {
                _code = code;
                _body = body;
                _cancelOnAnswer = cancelOnAnswer;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The token is already cancelled by the time the sender starts on the content.
                _cancelOnAnswer?.Cancel();
                return Task.FromResult(new HttpResponseMessage(_code) { Content = new StringContent(_body, Encoding.UTF8) });
            }
        }
    }
}
