namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// Selects the marks grid of one class and subject; a null Stream covers all streams and a null
/// Status means "Active".
/// </summary>
public class LoadStudentMarksRequestApi
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string? Stream { get; set; }
    public string SubjectCode { get; set; } = string.Empty;
    public string? Status { get; set; }
}

/// <summary>
/// Selects the rows for mark entry of one class and subject; a null Stream covers all streams.
/// </summary>
public class MarkEntryRequestApi
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string? Stream { get; set; }
    public string SubjectCode { get; set; } = string.Empty;
}
