/*
 * Shapes for exam marks. StudentMarkDTO reads one stored mark per enrollment, subject and paper.
 * MarkInputDTO batches component marks keyed by student term and component. MarkDetailDTO carries
 * a subject and paper code under validation limits.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// Data Transfer Object for Exam MarkDTO entity
/// </summary>
public class StudentMarkDTO
{
    public int MarkId { get; set; }
    public int EnrollmentId { get; set; }
    public int SubjectId { get; set; }
    public string PaperCode { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a mark row can exist with no value entered.
    /// </summary>
    public decimal? MarkValue { get; set; }
    public string? SubjectCode { get; set; }
    public string? SubjectName { get; set; }
}

public class MarkInputDTO
{
    public List<ComponentMarkInputDTO> Rows { get; set; } = new();
}

public class ComponentMarkInputDTO
{
    public int StudentTermId { get; set; }
    public int ComponentId { get; set; }
    /// <summary>
    /// Nullable, so a row can be sent with the mark left blank.
    /// </summary>
    public decimal? Mark { get; set; }
}

public class MarkDetailDTO
{
    /// <summary>
    /// Checked by data-annotation validation: an empty code fails Required, and a 21-character code
    /// fails MaxLength(20).
    /// </summary>
    [Required]
    [MaxLength(20)]
    public string SubjectCode { get; set; } = string.Empty;

    [MaxLength(20)]
    public string? PaperCode { get; set; }

    public decimal? MarkValue { get; set; }
}
