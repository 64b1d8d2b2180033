using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// Code and name of a subject as sent on create and update; both are required.
/// </summary>
public class SubjectCreateDTO
{
    [Required]
    public string SubjectCode { get; set; } = string.Empty;

    [Required]
    public string SubjectName { get; set; } = string.Empty;
}
