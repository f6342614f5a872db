/*
 * Event data for the login window closing, carrying no values.
 */
using System;

namespace DravoNor.FB.SymeDor.ExtendedFolder.WorkingFolder
{
    public class LoginWindowClosedEventArgs:EventArgs
    {
        public LoginWindowClosedEventArgs()
        {
        }
    }
}
