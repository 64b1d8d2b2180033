using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// Data Transfer Object for SubjectDTO entity
/// </summary>
public class SubjectDTO : SubjectCreateDTO
{
    /// <summary>
    /// Adds the stored id to the fields used when creating a subject.
    /// </summary>
    public int SubjectId { get; set; }
}
