/*
 * Carries student-term data between the API and the term procedures: a read shape for roster rows,
 * request shapes for a single placement, for bulk rows and for table-valued edits, and the add and
 * exclude requests with their per-student rows. None of the types has behaviour; each is a plain
 * property bag that callers fill and read. The read type starts its text columns as empty strings,
 * while the request types leave every text field nullable, so an absent value shows as empty on
 * reads and as null on requests.
 */
namespace LanvoVik.DTOs.Master
{
    /// <summary>
    /// One student-term row of the term roster; filled by column name from the term procedures.
    /// </summary>
    public class StudentBasicDTOs
    {
        /// <summary>
        /// Declared int here, while StudentMasterDTOs declares its RowNum as long, so the two row
        /// types are not interchangeable for this column.
        /// </summary>
        public int RowNum { get; set; }
        public int StudentId { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        /// <summary>
        /// OtherName, Gender, LIN and DefaultHouse are non-nullable here with empty defaults,
        /// whereas the same fields are nullable in StudentMasterDTOs, so code copying between the
        /// two must handle null.
        /// </summary>
        public string OtherName { get; set; } = string.Empty;
        public string Gender { get; set; } = string.Empty;
        public string LIN { get; set; } = string.Empty;
        public string DefaultHouse { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string Stream { get; set; } = string.Empty;
        public string Section { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        /// <summary>
        /// From here on the properties are nullable, so an instance that is never given them keeps
        /// null rather than an empty string.
        /// </summary>
        public string? PaymentCode { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultSection { get; set; }
        public string? ClassTeacher { get; set; }
        public DateTime? EntryDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? TermEndedDate { get; set; }
        public DateTime? NextTermStartDate { get; set; }
    }

    /// <summary>
    /// StudentTermId is a plain int, so a body that omits it binds as 0. Unlike the nullable ids of
    /// StaffCreateDTO and SubjectAllocationCreateDTO, there is no null here to mark a new row.
    /// </summary>
    public class StudentBasicCreateDTO
    {
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
    }

    /// <summary>
    /// Bulk rows carry the default class, stream and section rather than Class, Stream and Section,
    /// and they have no StudentTermId, so a row is identified only by StudentNumber, AcademicYear
    /// and Term.
    /// </summary>
    public class StudentBasicBulkRowDTO
    {
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultSection { get; set; }
        public string? Category { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
    }

    /// <summary>
    /// One student-term row to upsert; the fields follow the column order of
    /// dbo.StudentTermEditTVP.
    /// </summary>
    public class StudentTermEditDTO
    {
        /// <summary>
        /// A plain int, so every row supplies a StudentTermId, which is 0 when the caller sets
        /// none.
        /// </summary>
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Category { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// A student missing from a term, with both the term placement fields and the master defaults.
    /// </summary>
    public class StudentNotInTermDTO
    {
        public int StudentId { get; set; }
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultSection { get; set; }
        public string? DefaultHouse { get; set; }
        public string? Category { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// The text fields of the request bodies here are nullable, so a missing value reaches the
    /// controller's and service's own blank checks instead of failing model validation.
    /// </summary>
    public class AddStudentsToTermDTO
    {
        /// <summary>
        /// Students starts as an empty list, so a body that omits it yields zero rows instead of a
        /// null list.
        /// </summary>
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public List<AddStudentsToTermRowDTO> Students { get; set; } = new();
    }

    /// <summary>
    /// One student to add; the class is taken from Class, then ClassName, then DefaultClass.
    /// </summary>
    public class AddStudentsToTermRowDTO
    {
        public string? StudentNumber { get; set; }
        public string? Class { get; set; }
        /// <summary>
        /// ClassName is a second field for the class, accepted alongside Class and DefaultClass in
        /// the same row.
        /// </summary>
        public string? ClassName { get; set; }
        public string? DefaultClass { get; set; }
        public string? Stream { get; set; }
        public string? DefaultStream { get; set; }
        public string? Section { get; set; }
        public string? DefaultSection { get; set; }
        public string? Category { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// Class and stream apply to every listed student.
    /// </summary>
    public class ExcludeStudentFromTermDTO
    {
        /// <summary>
        /// Class and Stream sit here and not on the rows, so one request covers a single class and
        /// stream; excluding students from two classes takes two requests.
        /// </summary>
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<ExcludeStudentFromTermRowDTO> Students { get; set; } = new();
    }

    /// <summary>
    /// Each row names a student by StudentNumber; its other fields are per-student and nullable, so
    /// a row with only a number leaves them null.
    /// </summary>
    public class ExcludeStudentFromTermRowDTO
    {
        public string? StudentNumber { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Section { get; set; }
        public string? Status { get; set; }
    }
}
