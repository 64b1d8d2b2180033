using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvoVik.DTOs.Comment
{
    /// <summary>
    /// DTO for Comment descriptor (header) data
    /// Used for returning and receiving comment data from API
    /// </summary>
    public class CommentDescriptorDTO
    {
        /// <summary>
        /// Comment descriptor identifier
        /// </summary>
        public int CommentDescriptorId { get; set; }

        /// <summary>
        /// Academic year (e.g., 2025)
        /// </summary>
        public int AcademicYear { get; set; }

        /// <summary>
        /// Term (e.g., 1, 2, 3)
        /// Null indicates applicable to all terms
        /// </summary>
        public string Term { get; set; } = string.Empty;

        /// <summary>
        /// Class (e.g., 1, 2, 3, 4, 5, 6)
        /// Null indicates applicable to all classes
        /// </summary>
        public string Class { get; set; } = string.Empty;

        /// <summary>
        /// Comment type: Student/Paper combination
        /// </summary>
        public string CommentType { get; set; } = string.Empty;

        /// <summary>
        /// Determines if comment is active and available for use
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Timestamp when comment was created
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Timestamp when comment was last modified
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
        /// <summary>
        /// Collection of comment texts within this descriptor
        /// </summary>
        public List<CommentTextDTO> Texts { get; set; } = new List<CommentTextDTO>();
    }

    /// <summary>
    /// DTO for Comment text (detail) data within a Comment
    /// Used for receiving and sending comment data to API
    /// </summary>
    public class CommentTextDTO
    {
        /// <summary>
        /// Comment text identifier (0 for new comments, set by database for existing)
        /// </summary>
        public int CommentTextId { get; set; }

        /// <summary>
        /// Reference to the parent Comment
        /// </summary>
        public int CommentDescriptorId { get; set; }

        /// <summary>
        /// Minimum score threshold for this comment (0-100)
        /// </summary>
        public decimal MinMark { get; set; }

        /// <summary>
        /// Maximum score threshold for this comment (0-100)
        /// </summary>
        public decimal MaxMark { get; set; }

        /// <summary>
        /// The actual comment text for the score range
        /// </summary>
        public string CommentText { get; set; } = string.Empty;

        /// <summary>
        /// Determines if comment text is active and available for use
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Timestamp when comment text was created
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Timestamp when comment text was last modified
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// Filter DTO for Comment queries
    /// Used for GetCommentsByFilter endpoint
    /// </summary>
    public class CommentFilterDTO
    {
        /// <summary>
        /// Academic year (nullable)
        /// </summary>
        public int? AcademicYear { get; set; }

        /// <summary>
        /// Term (nullable)
        /// </summary>
        public string Term { get; set; }

        /// <summary>
        /// Class (nullable)
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// Comment type: Student/Paper combination
        /// </summary>
        public string CommentType { get; set; }
    }
}
