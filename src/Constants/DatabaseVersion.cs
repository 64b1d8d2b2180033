/*
 * Holds the current database schema version number as a shared constant.
 */
namespace LanvoVik.Constants
{
    public static class DatabaseVersion
    {
        public const int Current = 2;
    }
}
