/*
 * Request to add a component to a paper; MaxScore is optional and IsActive defaults to true.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment;

public class PaperComponentCreateDTO
{
    public int PaperId { get; set; }
    public string ComponentCode { get; set; } = string.Empty;
    public decimal? MaxScore { get; set; }
    public bool IsActive { get; set; } = true;
}
