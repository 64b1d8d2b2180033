namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// One band of the assessment grade scale (asst_GradeScale).
/// </summary>
public class GradeScaleDTO
{
    public int GradeId { get; set; }
    public decimal MinMark { get; set; }
    public decimal MaxMark { get; set; }
    public string Grade { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}

/// <summary>
/// Body of create and update; the id comes from the route.
/// </summary>
public class GradeScaleCreateDTO
{
    public decimal MinMark { get; set; }
    public decimal MaxMark { get; set; }
    public string Grade { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
