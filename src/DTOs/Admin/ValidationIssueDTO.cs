/*
 * One issue raised about an admin comment: its severity, its message and the id of the comment it
 * concerns.
 */
namespace LanvoVik.DTOs.Admin
{
    public class ValidationIssueDTO
    {
        /// <summary>
        /// "Error" or "Warning".
        /// </summary>
        public string Severity { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public int AffectedCommentId { get; set; }
    }
}
