/*
 * A public holiday of an academic year on a single date. The read row adds HolidayId and a
 * nullable CreatedDate, which the create body leaves out.
 */
namespace LanvoVik.DTOs.Attendance;

public class PublicHolidayDTO
{
    public int HolidayId { get; set; }
    public string AcademicYear { get; set; } = string.Empty;
    public string HolidayName { get; set; } = string.Empty;
    public DateTime HolidayDate { get; set; }
    public string? Description { get; set; }
    public DateTime? CreatedDate { get; set; }
}

public class PublicHolidayCreateDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string HolidayName { get; set; } = string.Empty;
    public DateTime HolidayDate { get; set; }
    public string? Description { get; set; }
}
