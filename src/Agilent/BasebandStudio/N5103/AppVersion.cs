/*
 * Holds the version string that AssemblyInfo.cs applies as the assembly version.
 */
namespace Agilent.BasebandStudio.N5103
{
    internal class AppVersion
    {
        public const string Version = "1.3.6.0";
    }
}
