namespace LanvoVik.DTOs.Master
{
    /// <summary>
    /// One student master row as read back from the student master procedures. RowNum is a long
    /// because the paged procedures return it as bigint.
    /// </summary>
    public class StudentMasterDTOs
    {
        public long RowNum { get; set; }
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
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
        public int ParentCount { get; set; }
        public string? PrimaryParentName { get; set; }
        public string? ParentsJson { get; set; }
    }

    /// <summary>
    /// Body of the single create and upsert calls. A blank StudentNumber asks the procedure for a
    /// new student.
    /// </summary>
    public class StudentCreateDTO
    {
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultSection { get; set; }
        public string? DefaultHouse { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
    }

    /// <summary>
    /// One row of the bulk student master import; the fields are the table-valued parameter's
    /// columns.
    /// </summary>
    public class StudentUpsertDto
    {
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultSection { get; set; }
        public string? DefaultHouse { get; set; }
        public string? Category { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// Row type of BulkUpsertStudentMasterRequestDTO; no code reads its members.
    /// </summary>
    public class StudentMasterBulkRowDTO
    {
    }
}
