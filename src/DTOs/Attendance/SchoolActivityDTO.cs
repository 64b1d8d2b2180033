/*
 * A school activity of an academic year on one date, with an optional type. The read row adds
 * ActivityId and a nullable CreatedDate, which the create body leaves out.
 */
namespace LanvoVik.DTOs.Attendance;

public class SchoolActivityDTO
{
    public int ActivityId { get; set; }
    public string AcademicYear { get; set; } = string.Empty;
    public string ActivityName { get; set; } = string.Empty;
    public DateTime ActivityDate { get; set; }
    public string? Description { get; set; }
    public string? ActivityType { get; set; }
    public DateTime? CreatedDate { get; set; }
}

public class SchoolActivityCreateDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string ActivityName { get; set; } = string.Empty;
    public DateTime ActivityDate { get; set; }
    public string? Description { get; set; }
    public string? ActivityType { get; set; }
}
