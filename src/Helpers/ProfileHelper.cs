/*
 * Decides whether the installed version, read from VersionTracking.CurrentVersion, is at least the
 * given dotted version. It compares the major, minor and patch numbers in turn.
 */
using System.Linq;
using Xamarin.Essentials;

namespace Zalraria.Helpers
{
    public static class ProfileHelper
    {
        public static bool HasMostRecentAppVersion(string versionToCompare)
        {
            var hasMostRecentVersion = true;
            // Null or empty input counts as up to date.
            if (string.IsNullOrEmpty(versionToCompare))
                return hasMostRecentVersion;

            var recentVersionNumbers = versionToCompare.Split('.').Select(int.Parse).ToList();
            var currentVersionNumbers = VersionTracking.CurrentVersion.Split('.').Select(int.Parse).ToList();

            // A version with fewer than three parts also counts as up to date, and any parts after
            // the third are ignored.
            if (recentVersionNumbers.Count < 3 || currentVersionNumbers.Count < 3)
                return hasMostRecentVersion;

            // The comparison is numeric, so 2.10.0 beats 2.9.0. For example, current 2.3.1 against
            // 2.4.0 gives false at the minor step. Current 2.3.5 against 2.3.1 stays true, because
            // only a smaller patch number changes the result.
            if (currentVersionNumbers[0] < recentVersionNumbers[0])
            {
                hasMostRecentVersion = false;
            }
            else if (currentVersionNumbers[0] > recentVersionNumbers[0])
            {
                hasMostRecentVersion = true;
            }
            else if (currentVersionNumbers[1] < recentVersionNumbers[1])
            {
                hasMostRecentVersion = false;
            }
            else if (currentVersionNumbers[1] > recentVersionNumbers[1])
            {
                hasMostRecentVersion = true;
            }
            else if (currentVersionNumbers[2] < recentVersionNumbers[2])
            {
                hasMostRecentVersion = false;
            }

            return hasMostRecentVersion;
        }
    }
}
