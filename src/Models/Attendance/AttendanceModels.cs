/*
 * Model classes for student attendance, public holidays, school activities and attendance logs,
 * each declaring only its integer key.
 */
namespace LanvoVik.Models.Attendance
{
    public class AttStudentAttendance
    {
        public int AttendanceId { get; set; }
    }

    public class AttPublicHoliday
    {
        public int HolidayId { get; set; }
    }

    public class AttSchoolActivity
    {
        public int ActivityId { get; set; }
    }

    public class AttendanceLog
    {
        public int Id { get; set; }
    }
}
