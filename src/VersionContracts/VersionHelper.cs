using System;
using System.Collections.Generic;
using System.Linq;

namespace Drademex.Launcher.Client.VersionContracts
{
    /// <summary>
    /// Static helper class for version comparison operations.
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// Gets all versions that apply to the specified channel.
        /// A version applies if its channel is less than or equal to the target channel.
        /// Only released versions are considered.
        /// </summary>
        /// <param name="versions">The collection of available versions.</param>
        /// <param name="channel">The release channel to filter by.</param>
        /// <returns>Versions that are applicable for the channel.</returns>
        public static IReadOnlyList<VersionEntry> GetVersionsForChannel(
            IEnumerable<VersionEntry> versions,
            ReleaseChannel channel)
        {
            // Entries whose channel string does not parse are dropped rather than failing the
            // whole list, so one unknown channel cannot block the rest. The result is
            // materialized, so callers can enumerate it more than once without re-running the
            // filter.
            return versions
                .Where(v => v.Released && 
                           ReleaseChannelExtensions.TryParse(v.Channel, out var vChannel) &&
                           channel.Includes(vChannel))
                .ToList();
        }

        /// <summary>
        /// Gets the latest version for the specified channel based on semantic versioning.
        /// </summary>
        /// <param name="versions">The collection of available versions.</param>
        /// <param name="channel">The release channel.</param>
        /// <returns>The latest version entry, or null if no versions are available.</returns>
        public static VersionEntry? GetLatestVersion(
            IEnumerable<VersionEntry> versions,
            ReleaseChannel channel)
        {
            // Empty input, or no released entry for the channel, leaves this empty and the method
            // returns null.
            var applicableVersions = GetVersionsForChannel(versions, channel);
            
            // Ordering is by parsed semantic version, not by string, so a version like 1.10.0
            // ranks above 1.9.0. Any unparseable version string throws here when the sort runs.
            return applicableVersions
                .OrderByDescending(v => SemanticVersion.Parse(v.Version))
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the latest mandatory version for the specified channel.
        /// </summary>
        /// <param name="versions">The collection of available versions.</param>
        /// <param name="channel">The release channel.</param>
        /// <returns>The latest mandatory version entry, or null if none exists.</returns>
        public static VersionEntry? GetMandatoryVersion(
            IEnumerable<VersionEntry> versions,
            ReleaseChannel channel)
        {
            // The mandatory filter runs after the channel and released filters, so an unreleased
            // mandatory entry never counts.
            var applicableVersions = GetVersionsForChannel(versions, channel)
                .Where(v => v.Mandatory);
            
            // Picks the newest mandatory entry, so an older mandatory release is covered by a
            // newer one.
            return applicableVersions
                .OrderByDescending(v => SemanticVersion.Parse(v.Version))
                .FirstOrDefault();
        }

        /// <summary>
        /// Checks if an update is available by comparing installed version to latest.
        /// </summary>
        /// <param name="installedVersion">The currently installed version.</param>
        /// <param name="latestVersion">The latest available version.</param>
        /// <returns>True if installedVersion differs from latestVersion.</returns>
        public static bool IsUpdateAvailable(string installedVersion, string latestVersion)
        {
            // Any difference counts, including an installed version that is newer than latest;
            // callers check IsDowngrade to tell the two cases apart.
            return SemanticVersion.Parse(installedVersion).CompareTo(SemanticVersion.Parse(latestVersion)) != 0;
        }

        /// <summary>
        /// Checks if we are on a downgrade path (installed version is newer than latest).
        /// </summary>
        /// <param name="installedVersion">The currently installed version.</param>
        /// <param name="latestVersion">The latest available version.</param>
        /// <returns>True if installed version is newer than latest.</returns>
        public static bool IsDowngrade(string installedVersion, string latestVersion)
        {
            // True only when installed sorts strictly above latest; equal versions are neither an
            // update nor a downgrade.
            return SemanticVersion.Parse(installedVersion).CompareTo(SemanticVersion.Parse(latestVersion)) > 0;
        }

        /// <summary>
        /// Determines if the installed version requires an update based on mandatory version.
        /// </summary>
        /// <param name="installedVersion">The currently installed version.</param>
        /// <param name="mandatoryVersion">The mandatory version to check against.</param>
        /// <returns>True if installedVersion is older than mandatoryVersion.</returns>
        public static bool IsUpdateRequired(string installedVersion, string? mandatoryVersion)
        {
            // A null or empty mandatory version means nothing is required, and it is never parsed.
            if (string.IsNullOrEmpty(mandatoryVersion))
                return false;
                
            var installed = SemanticVersion.Parse(installedVersion);
            var required = SemanticVersion.Parse(mandatoryVersion);
            
            // Strictly older only: being on exactly the mandatory version satisfies it.
            return installed < required;
        }

        /// <summary>
        /// Finds a specific version by version string.
        /// </summary>
        /// <param name="versions">The collection of available versions.</param>
        /// <param name="version">The version string to find.</param>
        /// <returns>The matching version entry, or null if not found.</returns>
        public static VersionEntry? FindVersion(
            IEnumerable<VersionEntry> versions,
            string version)
        {
            // The match is on the raw string, ignoring case, not on semantic equality, so forms
            // that parse the same but are written differently do not match. The first match wins
            // when there are duplicates.
            return versions.FirstOrDefault(v => 
                string.Equals(v.Version, version, StringComparison.OrdinalIgnoreCase));
        }
    }
}
