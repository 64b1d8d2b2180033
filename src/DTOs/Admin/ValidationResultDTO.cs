/*
 * Validation outcome: a validity flag, an issues list that starts empty, and summary text.
 */
namespace LanvoVik.DTOs.Admin
{
    public class ValidationResultDTO
    {
        public bool IsValid { get; set; }
        public List<ValidationIssueDTO> Issues { get; set; } = new List<ValidationIssueDTO>();
        public string Summary { get; set; } = string.Empty;
    }
}
