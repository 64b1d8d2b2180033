/*
 * Shapes the parent portal's responses: a dashboard that gathers the parent, the linked and
 * pending pupils, the current term with its progress summary, holidays and announcements, plus
 * per-pupil attendance, assessment, finance and timetable rows. Several portal types add no
 * members and simply derive from a parent-dashboard or finance type, so they carry exactly the
 * base's columns under a portal name; the using directive brings in the Parents-namespace bases.
 * Every list starts empty, so a section left unfilled still reads as an empty list, while single
 * nested objects are nullable and stay null until set.
 */
using LanvoVik.DTOs.Parents;

namespace LanvoVik.DTOs
{
    public class ParentPortalDashboardDTO
    {
        /// <summary>
        /// Parent, CurrentTerm and TermSummary are nullable and stay null until set, so callers
        /// must check them before reading their fields.
        /// </summary>
        public ParentPortalParentDTO? Parent { get; set; }
        public List<ParentPortalStudentDTO> Students { get; set; } = new();
        /// <summary>
        /// Pending pupils use the same row type as linked ones; the two are told apart by which
        /// list holds a row and by LinkStatus on each row.
        /// </summary>
        public List<ParentPortalStudentDTO> PendingStudents { get; set; } = new();
        public ParentPortalTermDTO? CurrentTerm { get; set; }
        public ParentPortalTermSummaryDTO? TermSummary { get; set; }
        public List<ParentPortalHolidayDTO> Holidays { get; set; } = new();
        public List<ParentPortalAnnouncementDTO> Announcements { get; set; } = new();
    }

    /// <summary>
    /// Has no password or hash field, unlike OnlineParentAuthDTO. CreatedDate is a non-nullable
    /// DateTime here, so an unset value is DateTime.MinValue rather than null.
    /// </summary>
    public class ParentPortalParentDTO
    {
        public int ParentId { get; set; }
        public string ParentName { get; set; } = string.Empty;
        public string ParentNumber { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? Occupation { get; set; }
        public string? Status { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// A linked or pending pupil. StudentTermId and the term fields stay null when the pupil has
    /// no enrolment in the requested term (always for a pending link).
    /// </summary>
    public class ParentPortalStudentDTO
    {
        public int ParentStudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, unlike ParentStudentId and StudentNumber, so a link row can hold a
        /// StudentNumber with no student id filled in.
        /// </summary>
        public int? StudentId { get; set; }
        public int? StudentTermId { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? Relationship { get; set; }
        /// <summary>
        /// The three flags are plain bools, so an unset flag reads as false.
        /// </summary>
        public bool IsPrimary { get; set; }
        public bool CanReceiveSMS { get; set; }
        public bool CanReceiveEmail { get; set; }
        /// <summary>
        /// Three separate statuses are kept, for the link, the student and the student-term row,
        /// and each is nullable on its own.
        /// </summary>
        public string? LinkStatus { get; set; }
        public string? StudentStatus { get; set; }
        public string? StudentTermStatus { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }
    }

    /// <summary>
    /// Same shape as the parent dashboard's current term.
    /// </summary>
    public class ParentPortalTermDTO : ParentDashboardTermDTO
    {
    }

    /// <summary>
    /// Progress through the current term as the procedure computes it.
    /// </summary>
    public class ParentPortalTermSummaryDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public DateTime? TermBegin { get; set; }
        public DateTime? TermEnd { get; set; }
        public DateTime? NextTermBegin { get; set; }
        /// <summary>
        /// The day counts are ints and ProgressPercentage is a decimal, all taken as given; nothing
        /// here recomputes them from the dates above.
        /// </summary>
        public int TotalDays { get; set; }
        public int DaysElapsed { get; set; }
        public int DaysRemaining { get; set; }
        public int DaysUntilStart { get; set; }
        public decimal ProgressPercentage { get; set; }
        public string Status { get; set; } = string.Empty;
        public string? Message { get; set; }
    }

    /// <summary>
    /// Same shape as the parent dashboard's holiday.
    /// </summary>
    public class ParentPortalHolidayDTO : ParentDashboardHolidayDTO
    {
    }

    /// <summary>
    /// Same shape as the parent dashboard's announcement.
    /// </summary>
    public class ParentPortalAnnouncementDTO : ParentDashboardAnnouncementDTO
    {
    }

    /// <summary>
    /// The result of the parent-to-pupil access check; same shape as
    /// ParentStudentAuthorizationDTO, which the same procedure fills.
    /// </summary>
    public class ParentPortalAuthorizationDTO : ParentStudentAuthorizationDTO
    {
    }

    /// <summary>
    /// DayOfWeek is an int, not System.DayOfWeek, so its numbering is whatever the procedure
    /// returns. The times of day are TimeSpan values measured from midnight.
    /// </summary>
    public class ParentPortalAttendanceDTO
    {
        public int LessonAttendanceId { get; set; }
        public DateTime AttendanceDate { get; set; }
        public int TimetableId { get; set; }
        public int DayOfWeek { get; set; }
        public int PeriodNumber { get; set; }
        public string? PeriodName { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string? SubjectCode { get; set; }
        public string? Status { get; set; }
        /// <summary>
        /// Check-in and check-out times are nullable, so a lesson row without a recorded time keeps
        /// null.
        /// </summary>
        public TimeSpan? CheckInTime { get; set; }
        public TimeSpan? CheckOutTime { get; set; }
        public string? AttendanceSource { get; set; }
        public string? Remarks { get; set; }
    }

    /// <summary>
    /// One subject's term result, with the per-paper scores beside the subject total.
    /// </summary>
    public class ParentPortalAssessmentDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string? SubjectCode { get; set; }
        public string? SubjectName { get; set; }
        /// <summary>
        /// Scores and Points are nullable decimals, so an unscored subject reads as null rather
        /// than 0.
        /// </summary>
        public decimal? TotalScore { get; set; }
        public string? Grade { get; set; }
        public string? Remark { get; set; }
        public decimal? Points { get; set; }
        /// <summary>
        /// Exactly two papers have their own score, grade and remark fields; a subject with more
        /// papers has no place for the rest here.
        /// </summary>
        public decimal? Paper1Score { get; set; }
        public string? Paper1Grade { get; set; }
        public string? Paper1Remark { get; set; }
        public decimal? Paper2Score { get; set; }
        public string? Paper2Grade { get; set; }
        public string? Paper2Remark { get; set; }
        public decimal? StudentAverage { get; set; }
        public string? SubjectCategory { get; set; }
    }

    /// <summary>
    /// The term's fee summary; Charges and Payments are filled by separate queries after it.
    /// </summary>
    public class ParentPortalFinanceDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string? ClassName { get; set; }
        public string? Section { get; set; }
        public string? PaymentCode { get; set; }
        /// <summary>
        /// The money fields are non-nullable decimals and start at 0 on a new instance. This type
        /// fills them as read and does not derive them from Charges or Payments.
        /// </summary>
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
        public decimal CarriedForwardAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal GrossOutstandingBalance { get; set; }
        public string? PaymentStatus { get; set; }
        /// <summary>
        /// Both lists start empty, so the summary can be read and serialised before any rows are
        /// added.
        /// </summary>
        public List<ParentPortalFeeChargeDTO> Charges { get; set; } = new();
        public List<ParentPortalPaymentDTO> Payments { get; set; } = new();
    }

    /// <summary>Same columns as the finance charge and payment rows.</summary>
    public class ParentPortalFeeChargeDTO : LanvoVik.DTOs.Finance.StudentFeeChargeDTO { }

    /// <summary>
    /// Inherits PaymentId, ReceiptNumber, PaymentDate, PaymentMethod, ReferenceNumber, Amount,
    /// PaymentType and Remarks from StudentPaymentLineDTO and adds nothing.
    /// </summary>
    public class ParentPortalPaymentDTO : LanvoVik.DTOs.Finance.StudentPaymentLineDTO { }

    /// <summary>
    /// Shares TimetableId, DayOfWeek, PeriodNumber, PeriodName and the start and end times with
    /// ParentPortalAttendanceDTO, and adds the placement fields, room and lesson type.
    /// </summary>
    public class ParentPortalTimetableDTO
    {
        public int TimetableId { get; set; }
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }
        public int DayOfWeek { get; set; }
        public int PeriodNumber { get; set; }
        public string? PeriodName { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string? SubjectCode { get; set; }
        public string? Room { get; set; }
        public string? LessonType { get; set; }
    }
}
