/*
 * Console host that maps its first argument to one PriroRio call and prints the result. A handled
 * command exits with 0. A missing or unknown command, or CheckDwCal without a challenge, prints
 * the usage to standard error and exits with 2.
 */
using System;

namespace PriroRioHost
{
    /// <summary>
    /// A host's part: creates PriroRio and calls the method its arguments name.
    ///   PriroRioHost.exe ClearSaveInfo | GetAuthorizeDate | GetAccessToken | Login | CheckDwCal CHALLENGE [callAPI] [clearSaveInfo]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var priroRio = new PriroRio.PriroRio();
            switch (args.Length > 0 ? args[0] : "")
            {
                case "ClearSaveInfo":
                    priroRio.ClearSaveInfo();
                    Console.WriteLine("cleared");
                    return 0;
                case "GetAuthorizeDate":
                    Console.WriteLine(priroRio.GetAuthorizeDate());
                    return 0;
                case "GetAccessToken":
                    Console.WriteLine(priroRio.GetAccessToken());
                    return 0;
                case "Login":
                    Console.WriteLine(priroRio.Login(0));
                    return 0;
                // The optional flags go through bool.Parse, which accepts only true or false in
                // any letter case; other text throws FormatException, which is not caught.
                case "CheckDwCal" when args.Length > 1:
                    Console.WriteLine(priroRio.CheckDwCal(args[1], 0, args.Length > 2 && bool.Parse(args[2]), args.Length > 3 && bool.Parse(args[3])));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: PriroRioHost.exe ClearSaveInfo | GetAuthorizeDate | GetAccessToken | Login | CheckDwCal CHALLENGE [callAPI] [clearSaveInfo]");
                    return 2;
            }
        }
    }
}
