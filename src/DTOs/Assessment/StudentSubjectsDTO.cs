using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

public class StudentSubjectDTO
{
    /// <summary>
    /// A subject link for a student; year, term, class and stream are optional.
    /// </summary>
    public string StudentNumber { get; set; } = string.Empty;
    public string SubjectCode { get; set; } = string.Empty;
    public string? Status { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
}

/// <summary>
/// Full set of subject choices for one student, each flagged selected or not.
/// </summary>
public class SubjectSelectionDTO
{
    [Required]
    [MaxLength(50)]
    public string StudentNumber { get; set; } = string.Empty;

    /// <summary>
    /// Required rejects only a missing list, not an empty one.
    /// </summary>
    [Required]
    public List<SubjectOptionDTO> Subjects { get; set; } = new();
}

public class SubjectOptionDTO
{
    [Required]
    [MaxLength(10)]
    public string SubjectCode { get; set; } = string.Empty;

    public bool IsSelected { get; set; }
}

/// <summary>
/// Subject choices of several students of one class for one term, saved together.
/// </summary>
public class BulkSubjectSelectionDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string ClassName { get; set; } = string.Empty;
    public List<SubjectSelectionDTO> Students { get; set; } = new();
}

/// <summary>
/// An optional subject offered to a student, flagged when the student has chosen it.
/// </summary>
public class OptionalSubjectDTO
{
    public string SubjectCode { get; set; } = string.Empty;
    public string SubjectName { get; set; } = string.Empty;
    public bool IsSelected { get; set; }
}
