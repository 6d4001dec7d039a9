/*
 * Holds a fixed version string as a public static field.
 */
namespace Solbetec
{
    class VersionInfo
    {
        public static string version = "1.2.3.4";
    }
}
