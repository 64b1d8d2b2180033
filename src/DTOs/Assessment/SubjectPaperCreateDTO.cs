/*
 * Request to add a paper to a subject; every field but IsActive is nullable, and IsActive defaults
 * to true.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

public class SubjectPaperCreateDTO
{
    public string? SubjectCode { get; set; }
    public string? PaperName { get; set; }
    public int? PaperOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
