/*
 * Holds the header block of one student's report card: identity, house, payment code, class and
 * stream placement, academic year, term and category, with no behaviour of its own. Every string
 * starts empty, so an absent OtherName or Stream reads as an empty string rather than null, unless
 * null is assigned.
 */
namespace LanvoVik.DTOs.Reports
{
    /// <summary>
    /// Header details of one student's report card, as returned by rpt_ReportCard_Header
    /// </summary>
    public class StudentInfoDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string OtherName { get; set; } = string.Empty;
        public string DefaultHouse { get; set; } = string.Empty;
        public string PaymentCode { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string Stream { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
    }
}
