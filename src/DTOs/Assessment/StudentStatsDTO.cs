/*
 * Dashboard student counts, given one row per class or one row per class and stream pair.
 */
namespace LanvoVik.DTOs.Assessment;

public class ClassStatsDTO
{
    public string Class { get; set; } = string.Empty;
    public int StudentCount { get; set; }
}

public class DashboardStreamStatsDTO
{
    public string Class { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;
    public int StudentCount { get; set; }
}
