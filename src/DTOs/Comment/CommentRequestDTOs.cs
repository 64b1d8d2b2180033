using System;

namespace LanvoVik.DTOs.Comment
{
    /// <summary>
    /// Request for the comment text whose mark range contains a mark
    /// </summary>
    public class CommentByMarkRequestDTO
    {
        public int AcademicYear { get; set; }
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string CommentType { get; set; } = string.Empty;
        public decimal Mark { get; set; }
    }

    /// <summary>
    /// Body for updating a comment descriptor (header) without its texts
    /// </summary>
    public class UpdateCommentDescriptorDTO
    {
        public int CommentDescriptorId { get; set; }
        public int AcademicYear { get; set; }
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string CommentType { get; set; } = string.Empty;
        public bool IsActive { get; set; }
    }
}
