/*
 * Attendance statuses for many students of one class, for one date and session number, saved in a
 * single request; Stream is optional.
 */
namespace LanvoVik.DTOs.Attendance;

public class BulkSessionSaveDTO
{
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string? Stream { get; set; }

    public DateTime AttendanceDate { get; set; }
    public int SessionNo { get; set; }

    /// <summary>
    /// Each record pairs a student number with a nullable status.
    /// </summary>
    public List<StudentSessionAttendanceDTO> Records { get; set; } = new();
}
