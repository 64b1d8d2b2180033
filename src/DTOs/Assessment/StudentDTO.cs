using LanvoVik.DTOs.Master;

namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// Data Transfer Object for Student entity
/// </summary>
public class StudentDTO : StudentCreateDTO
{
    /// <summary>
    /// Unique identifier for the student
    /// </summary>
    public int StudentId { get; set; }

    /// <summary>
    /// First date when the student entered the system
    /// </summary>
    public DateTime? EntryDate { get; set; }
}

/// <summary>
/// Student DTO with enrollment information for listing
/// </summary>
public class StudentWithEnrollmentDTO
{
    /// <summary>
    /// Flat listing row combining student details with one enrollment.
    /// </summary>
    public int StudentId { get; set; }
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string? OtherName { get; set; }
    public string LastName { get; set; } = string.Empty;
    public string? Gender { get; set; }
    /// <summary>
    /// Class is required text, while DefaultClass and the other defaults may be null.
    /// </summary>
    public string Class { get; set; } = string.Empty;
    public string? DefaultClass { get; set; }
    public string? DefaultStream { get; set; }
    public string? DefaultSection { get; set; }
    public string? DefaultHouse { get; set; }
    public string? LIN { get; set; }
    public string? Status { get; set; }
    public DateTime? EntryDate { get; set; }
    
    // Enrollment fields
    public int EnrollmentId { get; set; }
    public string? Stream { get; set; }
    public string? Section { get; set; }
    public string? Category { get; set; }
    public string? ClassTeacher { get; set; }
}
