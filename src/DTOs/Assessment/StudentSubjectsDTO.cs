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
