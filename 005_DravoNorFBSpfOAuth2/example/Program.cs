/*
 * Command-line sample that refreshes one OAuth 2.0 token with a client id and secret and prints
 * the result; exit code 2 means a wrong argument count, 1 a failed request and 0 success.
 */
using System;
using DravoNor.FB.Spf.OAuth2;

namespace OAuth2Example {

    /// <summary>
    /// Refreshes a token: OAuth2Example.exe TOKEN_ENDPOINT CLIENT_ID SECRET REFRESH_TOKEN
    /// </summary>
    public static class Program {

        public static int Main(string[] args) {
            if (args.Length != 4) {
                Console.Error.WriteLine("usage: OAuth2Example.exe TOKEN_ENDPOINT CLIENT_ID SECRET REFRESH_TOKEN");
                return 2;
            }
            var client = new OAuth2Client {
                OPSettings = new OpenIDProviderSettings { EndpointToken = args[0] },
                ClientCredentials = new UsernamePasswordCredentials(args[1], args[2])
            };
            try {
                // Result blocks and wraps any failure in AggregateException, which is why that
                // type is caught and its inner exception printed.
                Console.WriteLine(client.RefreshTokenAsync(args[3]).Result);
                return 0;
            }
            catch (AggregateException ex) {
                Console.WriteLine($"{ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
                return 1;
            }
        }
    }
}
