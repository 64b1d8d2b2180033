/*
 * Optional subject allocation query criteria; each field is a nullable string that stays null
 * unless set.
 */
namespace LanvoVik.DTOs.Admin
{
    public class SubjectAllocationFilterDTO
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Category { get; set; }
        public string? SubjectCode { get; set; }
        public string? TeacherName { get; set; }
    }
}
