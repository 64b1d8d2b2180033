using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Comment;

namespace LanvoVik.Repositories
{
    /// <summary>
    /// Comment descriptors own comment texts; texts are fetched and validated per descriptor id.
    /// </summary>
    public interface ICommentRepository
    {
        // ==================== COMMENT DESCRIPTOR OPERATIONS ====================
        
        /// <summary>
        /// Get all comment descriptors with optional filtering
        /// </summary>
        Task<List<CommentDescriptorDTO>> GetCommentDescriptorsAsync(CommentFilterDTO filter = null);
        
        /// <summary>
        /// Get a single comment descriptor by ID
        /// </summary>
        Task<CommentDescriptorDTO> GetCommentDescriptorByIdAsync(int commentDescriptorId);
        
        /// <summary>
        /// Insert a new comment descriptor and return its ID
        /// </summary>
        Task<int> InsertCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor);
        
        /// <summary>
        /// Update an existing comment descriptor
        /// </summary>
        Task<bool> UpdateCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor);
        
        /// <summary>
        /// Delete a comment descriptor (soft or hard delete)
        /// </summary>
        Task<bool> DeleteCommentDescriptorAsync(int commentDescriptorId, bool softDelete = true);
        
        
        // ==================== COMMENT TEXT OPERATIONS ====================
        
        /// <summary>
        /// Get all comment texts for a specific descriptor
        /// </summary>
        Task<List<CommentTextDTO>> GetCommentTextsByDescriptorAsync(int commentDescriptorId);
        
        /// <summary>
        /// Get a single comment text by ID
        /// </summary>
        Task<CommentTextDTO> GetCommentTextByIdAsync(int commentTextId);
        
        /// <summary>
        /// Insert a new comment text and return its ID
        /// </summary>
        Task<int> InsertCommentTextAsync(CommentTextDTO commentText);
        
        /// <summary>
        /// Update an existing comment text
        /// </summary>
        Task<bool> UpdateCommentTextAsync(CommentTextDTO commentText);
        
        /// <summary>
        /// Delete a comment text (soft or hard delete)
        /// </summary>
        Task<bool> DeleteCommentTextAsync(int commentTextId, bool softDelete = true);
        
        
        // ==================== VALIDATION & LOOKUP OPERATIONS ====================
        
        /// <summary>
        /// Get best matching comment based on mark and context
        /// </summary>
        Task<CommentTextDTO> GetCommentByMarkAsync(CommentByMarkRequestDTO request);
        
        /// <summary>
        /// Get all comment types for dropdown
        /// </summary>
        Task<List<CommentTypeDTO>> GetCommentTypesAsync();
        
        /// <summary>
        /// Get a single comment type by ID
        /// </summary>
        Task<CommentTypeDTO> GetCommentTypeByIdAsync(int commentTypeId);
        
        /// <summary>
        /// Get a single comment type by name (case-insensitive)
        /// </summary>
        Task<CommentTypeDTO> GetCommentTypeByNameAsync(string commentType);
        
        /// <summary>
        /// Insert a new comment type and return its ID
        /// </summary>
        Task<int> InsertCommentTypeAsync(CommentTypeDTO commentType);
        
        /// <summary>
        /// Update an existing comment type
        /// </summary>
        Task<bool> UpdateCommentTypeAsync(CommentTypeDTO commentType);
        
        /// <summary>
        /// Delete a comment type (fails if referenced by comments/descriptors unless forceDelete)
        /// </summary>
        Task<bool> DeleteCommentTypeAsync(int commentTypeId, bool forceDelete = false);
        
        /// <summary>
        /// Get distinct filter values for dropdowns
        /// </summary>
        Task<Dictionary<string, List<string>>> GetFilterOptionsAsync();
        
        /// <summary>
        /// Bulk insert multiple comments
        /// </summary>
        Task<int> BulkInsertCommentsAsync(CommentBulkInsertDTO bulkDTO);
        
        /// <summary>
        /// Copy comments between periods
        /// </summary>
        Task<int> CopyCommentsBetweenPeriodsAsync(CommentCopyDTO copyDTO);
        
        /// <summary>
        /// Bulk update comment texts
        /// </summary>
        Task<bool> BulkUpdateCommentsAsync(List<CommentTextDTO> commentTexts);
        
        /// <summary>
        /// Bulk delete comment texts
        /// </summary>
        Task<bool> BulkDeleteCommentsAsync(List<int> commentTextIds);
        
        /// <summary>
        /// Validate mark ranges for overlaps
        /// </summary>
        Task<ValidationResultDTO> ValidateMarkRangesAsync(int commentDescriptorId);
        
        /// <summary>
        /// Check if a comment descriptor exists
        /// </summary>
        Task<bool> CommentDescriptorExistsAsync(int commentDescriptorId);
        
        /// <summary>
        /// Check if a comment text exists
        /// </summary>
        Task<bool> CommentTextExistsAsync(int commentTextId);
    }
}
