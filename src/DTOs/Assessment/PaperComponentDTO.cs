/*
 * A component belongs to one paper through PaperId. MaxScore, ModifiedDate and Username are all
 * nullable, so any of them may be absent on a stored component.
 */
namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// A stored paper component.
/// </summary>
public class PaperComponentDTO
{
    public int ComponentId { get; set; }
    public int PaperId { get; set; }
    public string ComponentCode { get; set; } = string.Empty;
    public decimal? MaxScore { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? Username { get; set; }
}
