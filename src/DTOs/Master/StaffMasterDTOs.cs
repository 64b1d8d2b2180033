namespace LanvoVik.DTOs.Master;

/// <summary>
/// One staff member as the staff list shows it, with the department and designation used to
/// filter that list.
/// </summary>
public sealed class StaffDTO
{
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string? OtherName { get; set; }
    public string? Gender { get; set; }
    public string? PhoneNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string? Department { get; set; }
    public string? Designation { get; set; }
    public string? Status { get; set; }
}

/// <summary>
/// One entry of the staff pick-list.
/// </summary>
public sealed class StaffLookupDTO
{
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = "";
    public string FullName { get; set; } = "";
}

/// <summary>
/// Upsert payload for a staff member: a null StaffId creates one, a value names the one to
/// update. A blank StaffNumber is left to the procedure.
/// </summary>
public sealed class StaffCreateDTO
{
    public int? StaffId { get; set; }
    public string? StaffNumber { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string? OtherName { get; set; }
    public string? Gender { get; set; }
    public string? PhoneNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string? Department { get; set; }
    public string? Designation { get; set; }
    public string? Status { get; set; }
}

/// <summary>
/// One subject taught by one teacher to one class in a term.
/// </summary>
public sealed class SubjectAllocationDTO
{
    public int AllocationId { get; set; }
    public int StaffId { get; set; }
    public string TeacherName { get; set; } = "";
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public string Class { get; set; } = "";
    public string? Stream { get; set; }
    public string? Category { get; set; }
    public string SubjectCode { get; set; } = "";
}

/// <summary>
/// Upsert payload for a subject allocation: a null AllocationId creates one.
/// </summary>
public sealed class SubjectAllocationCreateDTO
{
    public int? AllocationId { get; set; }
    public int StaffId { get; set; }
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public string Class { get; set; } = "";
    public string? Stream { get; set; }
    public string? Category { get; set; }
    public string SubjectCode { get; set; } = "";
}
