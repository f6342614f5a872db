/*
 * Tests OAuth2Client token refresh, and the signed client assertion built by AssertionCredentials,
 * against a Python OpenID provider. The provider is started through PythonStub with the client id,
 * secret and refresh token the tests use. Each test gets a new provider, stopped in Dispose, and
 * Client aims requests at the provider's /token endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DravoNor.FB.Spf.OAuth2;
using DravoNor.FB.Spf.OAuth2.Cryptography;
using Newtonsoft.Json.Linq;
using Tests.Shared;
using Xunit;

namespace OAuth2.Tests
{
    public class OAuth2ClientTests : IDisposable
    {
        private readonly PythonStub provider = new PythonStub("openid_provider.py", "demo", "s3cret", "rt-known");

        public void Dispose() => provider.Dispose();

        private OAuth2Client Client(IClientCredentials credentials) => new OAuth2Client
        {
            OPSettings = new OpenIDProviderSettings { EndpointToken = provider.Url + "/token", RedirectURL = "http://127.0.0.1/cb" },
            ClientCredentials = credentials,
        };

        [Fact]
        public async Task RefreshReturnsNewTokens()
        {
            var holder = await Client(new UsernamePasswordCredentials("demo", "s3cret")).RefreshTokenAsync("rt-known");

            // The prefixes are what the provider hands out; the refresh token must also be
            // rotated, not echoed back.
            Assert.StartsWith("at-refresh_token-", holder.AccessToken);
            Assert.StartsWith("rt-", holder.RefreshToken);
            Assert.NotEqual("rt-known", holder.RefreshToken);
        }

        [Fact]
        public async Task RefreshWithUnknownTokenThrowsInvalidGrant()
        {
            // An unknown refresh token comes back as invalid_grant and must surface as
            // InvalidGrantException carrying that code and the provider's text.
            var grant = await Assert.ThrowsAsync<InvalidGrantException>(() => Client(new UsernamePasswordCredentials("demo", "s3cret")).RefreshTokenAsync("rt-unknown"));

            Assert.Equal("invalid_grant", grant.Error);
            Assert.Contains("unknown refresh token", grant.Message);
        }

        [Fact]
        public async Task RefreshWithAssertionIsAccepted()
        {
            using (var signer = new RsaSigner())
            {
                // Authenticates with a signed assertion instead of the secret; the token endpoint
                // URL doubles as the audience.
                var holder = await Client(new AssertionCredentials("demo", provider.Url + "/token", signer)).RefreshTokenAsync("rt-known");

                Assert.NotNull(holder.AccessToken);
            }
        }

        [Fact]
        public void AssertionIsSignedJwsWithClaims()
        {
            using (var signer = new RsaSigner())
            {
                var parameters = new Dictionary<string, string>();
                new AssertionCredentials("demo", "https://op.example/token", signer).Attach(parameters);

                var parts = parameters["client_assertion"].Split('.');
                Assert.Equal(3, parts.Length);
                // Verifies the third part against the first two joined by '.', using the same RSA
                // key, SHA-256 and PKCS#1 v1.5 padding that RS256 uses.
                Assert.True(signer.Rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Decode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                Assert.Equal("RS256", (string)JObject.Parse(Encoding.UTF8.GetString(Decode(parts[0])))["alg"]);
                var claims = JObject.Parse(Encoding.UTF8.GetString(Decode(parts[1])));
                // The client id serves as both subject and issuer, the audience is the token
                // endpoint, exp lies in the future and jti is a GUID.
                Assert.Equal("demo", (string)claims["sub"]);
                Assert.Equal("demo", (string)claims["iss"]);
                Assert.Equal("https://op.example/token", (string)claims["aud"]);
                Assert.True((long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                Assert.True(Guid.TryParse((string)claims["jti"], out _));
            }
        }

        private static byte[] Decode(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            // Restores the padding that base64url drops: a 43-character part gets (4 - 3) % 4 = 1
            // '=', and a 44-character part gets none.
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        private sealed class RsaSigner : ISigner, IDisposable
        {
            public RSA Rsa { get; } = new RSACryptoServiceProvider(2048);

            public string Algorithm => "RS256";

            public byte[] Sign(byte[] input) => Rsa.SignData(input, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            public void Dispose() => Rsa.Dispose();
        }
    }
}
