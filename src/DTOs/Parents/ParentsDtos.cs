/*
 * Defines the request and response shapes for linking parents to students by student number.
 * Creating a parent, attaching an existing parent, editing a link and requesting a link online
 * each carry the same link settings: relationship, a primary flag, and SMS and email consent. By
 * default a link is not primary and both channels are allowed. Approvals name a link or a parent
 * by id alone. The dashboard bundles the parent, the current term, linked and pending students,
 * holidays and announcements. The authorization record joins a parent, a link, a student and the
 * student's term, each with its own status.
 */
namespace LanvoVik.DTOs.Parents
{
    public class CreateParentDTO
    {
        public string ParentName { get; set; } = string.Empty;
        public string StudentNumber { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }

        public string? Relationship { get; set; }
        /// <summary>
        /// If a request leaves out these fields, the link is not primary and still receives SMS and
        /// email.
        /// </summary>
        public bool IsPrimary { get; set; } = false;
        public bool CanReceiveSMS { get; set; } = true;
        public bool CanReceiveEmail { get; set; } = true;
    }

    public class AddExistingParentDTO
    {
        /// <summary>
        /// Names the student by number only; the body holds no parent key.
        /// </summary>
        public string StudentNumber { get; set; } = string.Empty;

        public string? Relationship { get; set; }
        public bool IsPrimary { get; set; } = false;
        public bool CanReceiveSMS { get; set; } = true;
        public bool CanReceiveEmail { get; set; } = true;
    }

    /// <summary>
    /// Holds only link settings, with no parent, student or link key.
    /// </summary>
    public class UpdateParentStudentDTO
    {
        public string? Relationship { get; set; }
        /// <summary>
        /// A non-nullable bool with a default cannot show whether the field was sent, so an omitted
        /// IsPrimary looks the same as an explicit false.
        /// </summary>
        public bool IsPrimary { get; set; } = false;
        public bool CanReceiveSMS { get; set; } = true;
        public bool CanReceiveEmail { get; set; } = true;
    }

    public class OnlineParentStudentRequestDTO
    {
        public string StudentNumber { get; set; } = string.Empty;
        public string? Relationship { get; set; }
        public bool IsPrimary { get; set; } = false;
        public bool CanReceiveSMS { get; set; } = true;
        public bool CanReceiveEmail { get; set; } = true;
    }

    public class OnlineParentStudentApprovalDTO
    {
        public int ParentStudentId { get; set; }
    }

    public class OnlineParentApprovalDTO
    {
        public int ParentId { get; set; }
    }

    public class ParentDashboardDTO
    {
        /// <summary>
        /// Nullable, so the dashboard can be built without parent details.
        /// </summary>
        public OnlineParentDTO? Parent { get; set; }
        public ParentDashboardTermDTO? CurrentTerm { get; set; }

        public List<ParentDashboardStudentDTO> Students { get; set; } = new();
        public List<ParentStudentDTO> PendingStudents { get; set; } = new();
        public List<ParentDashboardHolidayDTO> Holidays { get; set; } = new();
        public List<ParentDashboardAnnouncementDTO> Announcements { get; set; } = new();
    }

    public class ParentDashboardStudentDTO
    {
        public int ParentStudentId { get; set; }
        public int ParentId { get; set; }

        /// <summary>
        /// StudentId is nullable while StudentNumber is not, so a link can be listed by student
        /// number when no student id is attached.
        /// </summary>
        public int? StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }

        public string? Relationship { get; set; }
        public bool IsPrimary { get; set; }
        public bool CanReceiveSMS { get; set; }
        public bool CanReceiveEmail { get; set; }
        /// <summary>
        /// This status and the two below are kept apart: one for the link, one for the student
        /// record and one for the student's term placement.
        /// </summary>
        public string? LinkStatus { get; set; }

        public string? StudentStatus { get; set; }

        /// <summary>
        /// Every term field is nullable, so a linked student who has no term placement can still
        /// appear.
        /// </summary>
        public int? StudentTermId { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }
        public string? StudentTermStatus { get; set; }
    }

    public class ParentStudentAuthorizationDTO
    {
        public int ParentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the dashboard row, these ids and the year and term are non-nullable, so the
        /// record expects one concrete term placement. Class, stream, section and category may
        /// still be null.
        /// </summary>
        public int ParentStudentId { get; set; }
        public int StudentId { get; set; }
        public int StudentTermId { get; set; }
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }

        /// <summary>
        /// One status per party (parent, link, student and term placement), so each can be checked
        /// on its own.
        /// </summary>
        public string? ParentStatus { get; set; }
        public string? LinkStatus { get; set; }
        public string? StudentStatus { get; set; }
        public string? StudentTermStatus { get; set; }
    }
}
