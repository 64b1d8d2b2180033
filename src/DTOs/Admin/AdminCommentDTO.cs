namespace LanvoVik.DTOs.Admin
{
    /// <summary>
    /// A report comment for a mark range, scoped by academic year, term, class and comment type.
    /// CommentId 0 marks a new comment.
    /// </summary>
    public class AdminCommentDTO
    {
        public int CommentId { get; set; }
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string CommentType { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public string CommentText { get; set; } = string.Empty;
        public bool IsActive { get; set; }
    }
}
