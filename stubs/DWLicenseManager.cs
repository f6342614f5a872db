// Stand-in for the licence service that 004_PrintTool's start checks (DWLicenseManager).
// Not the real licence manager: the service can't be had here, so this stand-in always refuses,
// and the program shows VHP_LicenseError and shuts down.
namespace PrintTool.Utilities
{
    public class DWLicenseManager
    {
        /// <summary>Always refuses: no validation data, non-zero result.</summary>
        public int CallIsDWBELicenseValid(byte[] random, out byte[] info)
        {
            info = null;
            return -1;
        }

        /// <summary>Never reached after a refusal; gives no data that could echo the random bytes.</summary>
        public byte[] GetValidationData(byte[] info)
        {
            return new byte[0];
        }
    }
}
