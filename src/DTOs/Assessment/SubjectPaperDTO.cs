namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// A stored subject paper; PaperComponents is empty unless the components were loaded with it.
/// </summary>
public class SubjectPaperDTO
{
    public int PaperId { get; set; }
    public string? SubjectCode { get; set; }
    public string? PaperName { get; set; }
    public int? PaperOrder { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? Username { get; set; }
    public List<PaperComponentDTO> PaperComponents { get; set; } = new();
}
