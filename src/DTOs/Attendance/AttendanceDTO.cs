namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// One row of the attendance register: a student with the status recorded for a session.
/// </summary>
public class AttendanceDTO
{
    public long RowNum { get; set; }
    public string? StudentNumber { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? OtherName { get; set; }
    public string? Gender { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public string? Section { get; set; }
    public string? Category { get; set; }
    public int SessionNo { get; set; }
    public string? Status { get; set; }
    public DateTime? AttendanceDate { get; set; }
}
