/*
 * Request to add a parent contact for a student found by StudentNumber. Data-annotation validation
 * requires the student number and phone number and caps every string's length.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

public class ParentContactCreateDTO
{
    [Required]
    [MaxLength(50)]
    public string StudentNumber { get; set; } = string.Empty;

    [MaxLength(200)]
    public string? ParentName { get; set; }

    [Required]
    [MaxLength(50)]
    public string PhoneNumber { get; set; } = string.Empty;

    [MaxLength(200)]
    public string? Email { get; set; }

    [MaxLength(50)]
    public string? Relationship { get; set; }

    public bool IsPrimary { get; set; }
}
