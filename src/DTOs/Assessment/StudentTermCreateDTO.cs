namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// One student's placement in a term, used to add a student to a term or exclude one from it.
/// </summary>
public class StudentTermCreateDTO
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public string? StudentNumber { get; set; }
    public string? Section { get; set; }
    public string? Category { get; set; }
    public string? PaymentCode { get; set; }
    public string? Status { get; set; }
}
