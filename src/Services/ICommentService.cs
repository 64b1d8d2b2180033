/*
 * Declares report comment management: comment descriptors, the comment texts under each
 * descriptor, and comment types, plus lookup by mark, filter options, bulk insert, update and
 * delete, copying between periods, and mark-range validation. Every result is wrapped in
 * ApiResponseDTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Comment;

namespace LanvoVik.Services
{
    public interface ICommentService
    {
        /// <summary>
        /// filter defaults to null, so a call with no argument requests descriptors without a
        /// filter.
        /// </summary>
        Task<ApiResponseDTO<List<CommentDescriptorDTO>>> GetCommentDescriptorsAsync(CommentFilterDTO? filter = null);
        Task<ApiResponseDTO<CommentDescriptorDTO>> GetCommentDescriptorByIdAsync(int commentDescriptorId);
        /// <summary>
        /// Inserts return an int and updates and deletes return a bool, each inside the response
        /// wrapper.
        /// </summary>
        Task<ApiResponseDTO<int>> InsertCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor);
        Task<ApiResponseDTO<bool>> UpdateCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor);
        /// <summary>
        /// softDelete defaults to true, so a caller must pass false to ask for the other kind of
        /// delete.
        /// </summary>
        Task<ApiResponseDTO<bool>> DeleteCommentDescriptorAsync(int commentDescriptorId, bool softDelete = true);
        
        Task<ApiResponseDTO<List<CommentTextDTO>>> GetCommentTextsByDescriptorAsync(int commentDescriptorId);
        Task<ApiResponseDTO<CommentTextDTO>> GetCommentTextByIdAsync(int commentTextId);
        Task<ApiResponseDTO<int>> InsertCommentTextAsync(CommentTextDTO commentText);
        Task<ApiResponseDTO<bool>> UpdateCommentTextAsync(CommentTextDTO commentText);
        Task<ApiResponseDTO<bool>> DeleteCommentTextAsync(int commentTextId, bool softDelete = true);
        /// <summary>
        /// Returns a single comment text for the mark request rather than a list.
        /// </summary>
        Task<ApiResponseDTO<CommentTextDTO>> GetCommentByMarkAsync(CommentByMarkRequestDTO request);
        
        Task<ApiResponseDTO<List<CommentTypeDTO>>> GetCommentTypesAsync();
        Task<ApiResponseDTO<CommentTypeDTO>> GetCommentTypeByIdAsync(int commentTypeId);
        Task<ApiResponseDTO<int>> InsertCommentTypeAsync(CommentTypeDTO commentType);
        Task<ApiResponseDTO<bool>> UpdateCommentTypeAsync(CommentTypeDTO commentType);
        /// <summary>
        /// Comment types take a forceDelete flag that defaults to false, instead of the softDelete
        /// flag used for descriptors and texts.
        /// </summary>
        Task<ApiResponseDTO<bool>> DeleteCommentTypeAsync(int commentTypeId, bool forceDelete = false);
        
        /// <summary>
        /// Filter options come back as a map from a string key to a list of string values.
        /// </summary>
        Task<ApiResponseDTO<Dictionary<string, List<string>>>> GetFilterOptionsAsync();
        Task<ApiResponseDTO<int>> BulkInsertCommentsAsync(CommentBulkInsertDTO bulkDTO);
        Task<ApiResponseDTO<int>> CopyCommentsBetweenPeriodsAsync(CommentCopyDTO copyDTO);
        Task<ApiResponseDTO<bool>> BulkUpdateCommentsAsync(List<CommentTextDTO> commentTexts);
        /// <summary>
        /// Bulk delete takes only a list of text ids and returns a single bool for the whole batch.
        /// </summary>
        Task<ApiResponseDTO<bool>> BulkDeleteCommentsAsync(List<int> commentTextIds);
        /// <summary>
        /// Validation covers one descriptor's mark ranges and returns a ValidationResultDTO rather
        /// than a bool.
        /// </summary>
        Task<ApiResponseDTO<ValidationResultDTO>> ValidateMarkRangesAsync(int commentDescriptorId);
        Task<ApiResponseDTO<bool>> CommentDescriptorExistsAsync(int commentDescriptorId);
        Task<ApiResponseDTO<bool>> CommentTextExistsAsync(int commentTextId);
    }
}
