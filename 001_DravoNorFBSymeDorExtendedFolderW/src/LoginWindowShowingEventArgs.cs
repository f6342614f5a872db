/*
 * Event data for the login window about to show; it holds nothing.
 */
using System;

namespace DravoNor.FB.SymeDor.ExtendedFolder.WorkingFolder
{
    public class LoginWindowShowingEventArgs:EventArgs
    {
        public LoginWindowShowingEventArgs()
        {

        }
    }
}
