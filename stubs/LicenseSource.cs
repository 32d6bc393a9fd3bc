// Stand-in for the AutoMate host's licence source. This host holds no licence: it refuses every
// licence it is asked for, with no key, setting, date, flag or file that passes it.
namespace AutoMate.Plugins
{
    public static class LicenseSource
    {
        public static bool IsLicensed(string licenseId)
        {
            return false;
        }
    }
}
