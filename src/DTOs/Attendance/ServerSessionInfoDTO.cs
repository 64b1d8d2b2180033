/*
 * The server's current date and time of day, plus the number and name of the session in progress,
 * which are null when no session is current.
 */
namespace LanvoVik.DTOs.Attendance;

public class ServerSessionInfoDTO
{
    public DateTime ServerDate { get; set; }
    public TimeSpan ServerTime { get; set; }

    public int? CurrentSessionNo { get; set; }
    public string? CurrentSessionName { get; set; }
}
