/*
 * Plain data holders for a parent's dashboard view: the current term with its dates, school
 * holidays, and announcements. They carry no behaviour, and every non-nullable string starts as an
 * empty string, so readers see empty rather than null when a value was never set.
 */
namespace LanvoVik.DTOs.Parents
{
    public class ParentDashboardTermDTO
    {
        public int TermId { get; set; }
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        /// <summary>
        /// All three term dates are nullable, so any of them may be unknown; check HasValue before
        /// comparing or subtracting them.
        /// </summary>
        public DateTime? TermBegin { get; set; }
        public DateTime? TermEnd { get; set; }
        public DateTime? NextTermBegin { get; set; }
    }

    public class ParentDashboardHolidayDTO
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Holiday dates are not nullable and read as DateTime.MinValue if never assigned.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; } = string.Empty;
    }

    /// <summary>
    /// EndDate is nullable, so an announcement may have no end.
    /// </summary>
    public class ParentDashboardAnnouncementDTO
    {
        public int AnnouncementId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string AnnouncementType { get; set; } = string.Empty;
        public string Priority { get; set; } = string.Empty;
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsPinned { get; set; }
        public string? TargetAudience { get; set; }
        public string? AttachmentPath { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
