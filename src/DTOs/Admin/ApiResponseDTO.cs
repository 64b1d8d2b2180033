using System;
using System.Collections.Generic;
using LanvoVik.DTOs.Comment;

namespace LanvoVik.DTOs.Admin
{
    // ============ FILTER DTOS ============

    public class GradeScaleFilterDTO
    {
        public string GradeLevel { get; set; }
        public string LevelType { get; set; }
        public string Grade { get; set; }
        public string Descriptor { get; set; }
    }



}

namespace LanvoVik.DTOs.Common
{
    // ============ API RESPONSE WRAPPER ============

    public class ApiResponseDTO<T>
    {
        /// <summary>
        /// Success and IsSuccess are separate fields; the factories always set them equal, but an
        /// object filled in by hand must set both.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public T Data { get; set; }
        /// <summary>
        /// Errors starts as an empty list, so a consumer can iterate it without a null check.
        /// </summary>
        public List<string> Errors { get; set; } = new();
        
        // Shorthand properties for backward compatibility
        public bool IsSuccess { get; set; }

        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        
        // Factory method for quick success response
        public static ApiResponseDTO<T> Ok(T data, string message = "Operation successful")
        {
            // Errors is set to a fresh empty list so a success response never carries stale
            // errors.
            return new ApiResponseDTO<T>
            {
                Success = true,
                IsSuccess = true,
                Message = message,
                Data = data,
                Errors = new List<string>()
            };
        }

        // Factory method for quick error response
        public static ApiResponseDTO<T> Error(string errorMessage)
        {
            // The message is placed in both Message and Errors, so callers reading either one see
            // it; Data is default(T), which is null for reference types and zero or false for
            // value types.
            return new ApiResponseDTO<T>
            {
                Success = false,
                IsSuccess = false,
                Message = errorMessage,
                Data = default(T),
                Errors = new List<string> { errorMessage }
            };
        }

        public static ApiResponseDTO<T> Fail(string errorMessage, List<string>? errors = null)
        {
            var response = Error(errorMessage);
            if (errors != null) response.Errors = errors;
            return response;
        }

        public static ApiResponseDTO<T> NotFound(string message) => Error(message);
    }

    public class ApiResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public object? Data { get; set; }
    }
}

namespace LanvoVik.DTOs.Admin
{
    /// <summary>
    /// DTO for bulk comment insertion
    /// Used for importing comments from Excel or other sources
    /// </summary>
    public class CommentBulkInsertDTO
    {
        /// <summary>
        /// Academic year of the comments
        /// </summary>
        public int AcademicYear { get; set; }

        /// <summary>
        /// Term (null for all terms)
        /// </summary>
        public string Term { get; set; } = string.Empty;

        /// <summary>
        /// Class (null for all classes)
        /// </summary>
        public string Class { get; set; } = string.Empty;

        /// <summary>
        /// Type of comment
        /// </summary>
        public string CommentType { get; set; } = string.Empty;

        /// <summary>
        /// List of comments to insert
        /// </summary>
        public List<CommentTextDTO> Comments { get; set; } = new List<CommentTextDTO>();
    }

    /// <summary>
    /// DTO for copying comments from one context to another
    /// </summary>
    public class CommentCopyDTO
    {
        /// <summary>
        /// Source academic year
        /// </summary>
        public int SourceAcademicYear { get; set; }

        /// <summary>
        /// Target academic year
        /// </summary>
        public int TargetAcademicYear { get; set; }

        /// <summary>
        /// Source term
        /// </summary>
        public string SourceTerm { get; set; } = string.Empty;

        /// <summary>
        /// Target term
        /// </summary>
        public string TargetTerm { get; set; } = string.Empty;

        /// <summary>
        /// Source class
        /// </summary>
        public string SourceClass { get; set; } = string.Empty;

        /// <summary>
        /// Target class
        /// </summary>
        public string TargetClass { get; set; } = string.Empty;

        /// <summary>
        /// Source comment type
        /// </summary>
        public string SourceCommentType { get; set; } = string.Empty;

        /// <summary>
        /// Target comment type
        /// </summary>
        public string? TargetCommentType { get; set; }
    }

    /// <summary>
    /// DTO for Comment type reference data
    /// </summary>
    public class CommentTypeDTO
    {
        /// <summary>
        /// Comment type identifier
        /// </summary>
        public int CommentTypeId { get; set; }

        /// <summary>
        /// Comment type description
        /// </summary>
        public string CommentType { get; set; } = string.Empty;

        /// <summary>
        /// Determines if comment type is active
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Creation timestamp
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Last modification timestamp
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// DTO for dashboard statistics
    /// </summary>
    public class DashboardStatisticsDTO
    {
        /// <summary>
        /// Total number of students
        /// </summary>
        public int TotalStudents { get; set; }

        /// <summary>
        /// Total number of users/teachers
        /// </summary>
        public int TotalTeachers { get; set; }

        /// <summary>
        /// Total number of active papers/subjects
        /// </summary>
        public int TotalPapers { get; set; }

        /// <summary>
        /// Total number of active fee transactions
        /// </summary>
        public int TotalTransactions { get; set; }

        /// <summary>
        /// Total number of active grade scales
        /// </summary>
        public string TotalGradeScales { get; set; }

        /// <summary>
        /// Total number of active fee categories
        /// </summary>
        public string TotalFeeCategories { get; set; }

        /// <summary>
        /// Total number of active public holidays
        /// </summary>
        public string TotalHolidays { get; set; }
    }
}
