namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// The whole subject set of one class for one term, sent in a single call.
/// </summary>
public class ClassSubjectConfigDTO
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public List<SubjectConfigItem> Subjects { get; set; } = new();
}

/// <summary>
/// One configured subject of a class for a term, read by column name from asst_GetClassSubjects.
/// </summary>
public class ClassSubjectDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string SubjectCode { get; set; } = string.Empty;
    public bool IsCompulsory { get; set; }
    public int? MaxStudents { get; set; }
}

/// <summary>
/// An optional subject a student term may take, read by column name from
/// asst_GetAvailableOptionalSubjects; IsSelected marks the ones already chosen.
/// </summary>
public class AvailableOptionalSubjectDTO
{
    public string SubjectCode { get; set; } = string.Empty;
    public string SubjectName { get; set; } = string.Empty;
    public bool IsSelected { get; set; }
}

/// <summary>
/// Applies Action to one subject for the listed students of a class; a null or empty list is sent
/// to the procedure as NULL.
/// </summary>
public class EnrollmentRequestDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string SubjectCode { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public List<string>? StudentNumbers { get; set; }
}
