/*
 * Three-part version number, built from integers or from "a.b.c" text, that can be compared and
 * formatted back.
 */
namespace Dorvorio.Updater.Scripts.Utils
{
    public class VersionNumber
    {
        public int PrimaryNumber { get; }
        public int PointReleaseNumber { get; }
        public int PatchNumber { get; }

        public VersionNumber(int primaryNumber, int pointReleaseNumber, int patchNumber)
        {
            PrimaryNumber = primaryNumber;
            PointReleaseNumber = pointReleaseNumber;
            PatchNumber = patchNumber;
        }

        public VersionNumber(string version)
        {
            var numbers = version.Split('.');
            PrimaryNumber = int.Parse(numbers[0]);
            PointReleaseNumber = int.Parse(numbers[1]);
            PatchNumber = int.Parse(numbers[2]);
        }

        /// <summary>
        /// Returns true only when this version is strictly higher than the argument, comparing
        /// major, then point release, then patch. For example, 1.4.0 against 1.3.9 is true at the
        /// point release, and equal versions give false.
        /// </summary>
        public bool IsHigherVersion(VersionNumber versionToCompare)
        {
            if (versionToCompare.PrimaryNumber > PrimaryNumber)
                return false;

            if (versionToCompare.PrimaryNumber < PrimaryNumber)
                return true;

            // the same primary

            if (versionToCompare.PointReleaseNumber > PointReleaseNumber)
                return false;

            if (versionToCompare.PointReleaseNumber < PointReleaseNumber)
                return true;

            // the same point release

            if (versionToCompare.PatchNumber >= PatchNumber)
                return false;

            // patch lesser than current patch

            return true;
        }

        public string VersionAsText()
        {
            // Parts are not padded, so patch 10 prints as "1.2.10".
            return PrimaryNumber + "." + PointReleaseNumber + "." + PatchNumber;
        }
    }
}
