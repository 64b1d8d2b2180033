/*
 * Lightweight assessment-side models of students, subjects, marks, grade scales and subject
 * papers, linked by navigation properties. A mark points to a StudentEnrollment and a subject,
 * both by id and by reference. A student master owns collections of term rows, subject choices and
 * parent contacts; each of these points back to it and shares its StudentNumber string. A subject
 * paper owns its components, each pointing back through PaperId, and the collections start as
 * empty lists, so they are never null on a newly built object.
 */
using LanvoVik.Models.Enrollment;

namespace LanvoVik.Models.Assessment
{
    public class AsstStudent
    {
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? Residence { get; set; }
        public string? House { get; set; }
        public string? PhotoPath { get; set; }
        public string? LIN { get; set; }
        public string? Username { get; set; }
        public string? Status { get; set; }
    }

    public class AsstStudentMark
    {
        public int MarkId { get; set; }
        public int EnrollmentId { get; set; }
        public int SubjectId { get; set; }
        /// <summary>
        /// PaperCode is optional, so a mark need not name a paper.
        /// </summary>
        public string? PaperCode { get; set; }
        /// <summary>
        /// MarkValue is nullable, so a missing mark stays distinct from a mark of zero.
        /// </summary>
        public decimal? MarkValue { get; set; }
        public StudentEnrollment? Enrollment { get; set; }
        public AsstSubject? Subject { get; set; }
    }

    public class AsstSubject
    {
        public int SubjectId { get; set; }
        public string SubjectCode { get; set; } = string.Empty;
        public string SubjectName { get; set; } = string.Empty;
    }

    public class AsstGradeScale
    {
        public int GradeId { get; set; }
        /// <summary>
        /// MinMark and MaxMark are nullable, so a band can be open at either end; IsActive is a
        /// nullable bool with three states: true, false and unset.
        /// </summary>
        public decimal? MinMark { get; set; }
        public decimal? MaxMark { get; set; }
        public string? Grade { get; set; }
        public string? Remark { get; set; }
        public bool? IsActive { get; set; }
    }

    public class AsstStudentOption
    {
        /// <summary>
        /// Only the pair of EnrollmentId and SubjectId is held; there is no separate id property.
        /// </summary>
        public int EnrollmentId { get; set; }
        public int SubjectId { get; set; }
    }

    public class AsstClassSubject
    {
        /// <summary>
        /// Links a class name to a subject by the SubjectCode string, not by SubjectId.
        /// </summary>
        public string Class { get; set; } = string.Empty;
        public string SubjectCode { get; set; } = string.Empty;
        public AsstSubject? Subject { get; set; }
    }

    public class AsstStudentMaster
    {
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public ICollection<AsstStudentTerm> StudentTerms { get; set; } = new List<AsstStudentTerm>();
        public ICollection<AsstStudentSubject> StudentSubjects { get; set; } = new List<AsstStudentSubject>();
        public ICollection<AsstParentContact> ParentContacts { get; set; } = new List<AsstParentContact>();
    }

    public class AsstStudentTerm
    {
        public int StudentTermId { get; set; }
        /// <summary>
        /// The term row links to the master by the student's number, not by StudentId.
        /// </summary>
        public string StudentNumber { get; set; } = string.Empty;
        public AsstStudentMaster? StudentMaster { get; set; }
    }

    public class AsstStudentMarkTerm
    {
        public int Id { get; set; }
    }

    public class AsstStudentSubject
    {
        public string StudentNumber { get; set; } = string.Empty;
        public string SubjectCode { get; set; } = string.Empty;
        public AsstStudentMaster? StudentMaster { get; set; }
    }

    public class AsstParentContact
    {
        public int ParentContactId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public AsstStudentMaster? StudentMaster { get; set; }
    }

    public class AsstChangeOutbox
    {
        public int Id { get; set; }
    }

    public class AsstPaperComponent
    {
        public int ComponentId { get; set; }
        /// <summary>
        /// PaperId refers to AsstSubjectPaper.PaperId; MaxScore is nullable, so a component may
        /// have no maximum.
        /// </summary>
        public int PaperId { get; set; }
        public string ComponentCode { get; set; } = string.Empty;
        public decimal? MaxScore { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string? Username { get; set; }
        public AsstSubjectPaper? SubjectPaper { get; set; }
    }

    public class AsstSubjectPaper
    {
        public int PaperId { get; set; }
        /// <summary>
        /// SubjectCode is nullable, so a paper need not be tied to a subject; PaperOrder is
        /// nullable too.
        /// </summary>
        public string? SubjectCode { get; set; }
        public string? PaperName { get; set; }
        public int? PaperOrder { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string? Username { get; set; }
        public ICollection<AsstPaperComponent> PaperComponents { get; set; } = new List<AsstPaperComponent>();
        public AsstSubject? Subject { get; set; }
    }
}
