namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// DTO for getting saved report comments from Comment table
/// </summary>
public class ReportCommentDTO
{
    /// <summary>
    /// MinMark and MaxMark are nullable when read back, so a stored comment may have no score
    /// range.
    /// </summary>
    public int CommentId { get; set; }
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
    /// <summary>
    /// A null Stream leaves the comment scoped to the class rather than to one stream.
    /// </summary>
    public string? Stream { get; set; }
    public string CommentType { get; set; }
    public decimal? MinMark { get; set; }
    public decimal? MaxMark { get; set; }
    public string ConditionType { get; set; }
    public string ConditionValue { get; set; }
    public string CommentText { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// DTO for saving/updating report comments
/// </summary>
public class SaveReportCommentDto
{
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
    public string? Stream { get; set; }
    public string CommentType { get; set; }
    /// <summary>
    /// On save the range bounds are non-nullable, so an omitted bound binds as zero.
    /// </summary>
    public decimal MinMark { get; set; }
    public decimal MaxMark { get; set; }
    public string? ConditionType { get; set; }
    public string? ConditionValue { get; set; }
    public string CommentText { get; set; }
}

/// <summary>
/// DTO for filtering saved report comments
/// </summary>
public class GetReportCommentsDto
{
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
}
