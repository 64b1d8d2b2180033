/*
 * Wraps every ICommentRepository call for comment descriptors, comment texts and comment types in
 * an ApiResponseDTO, so callers get an Ok or Error result instead of an exception. Methods that
 * take input first check required fields and return an Error with a message before the repository
 * is touched. They then await one repository call and map its result: single lookups and updates
 * turn null or false into an Error, and the rest wrap the value in Ok. The injected repository is
 * the only state, so calls need no set order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Comment;
using LanvoVik.Models;
using LanvoVik.Repositories;

namespace LanvoVik.Services
{
    public class CommentService : ICommentService
    {
        /// <summary>
        /// The only dependency and the only state; each method delegates exactly one awaited call
        /// to it.
        /// </summary>
        private readonly ICommentRepository _repository;

        public CommentService(ICommentRepository repository)
        {
            // Stored as given; a null repository only shows up later, when a call throws inside a
            // try block and comes back as an Error.
            _repository = repository;
        }

        // Comment Descriptor Services
        public async Task<ApiResponseDTO<List<CommentDescriptorDTO>>> GetCommentDescriptorsAsync(
            CommentFilterDTO? filter = null)
        {
            // Every method uses this pattern: the whole body runs inside try, so anything thrown,
            // including a null argument being dereferenced, becomes an Error carrying ex.Message.
            try
            {
                // The filter, null by default, goes to the repository unchanged; this layer
                // applies no filtering of its own.
                var result = await _repository.GetCommentDescriptorsAsync(filter);
                // An empty list is still returned as Ok; only an exception produces an Error here.
                return ApiResponseDTO<List<CommentDescriptorDTO>>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<CommentDescriptorDTO>>.Error($"Error retrieving comment descriptors: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<CommentDescriptorDTO?>> GetCommentDescriptorByIdAsync(int commentDescriptorId)
        {
            try
            {
                var result = await _repository.GetCommentDescriptorByIdAsync(commentDescriptorId);
                // Although the response type is nullable, a missing descriptor is reported as an
                // Error rather than Ok(null), so callers can treat Ok as found.
                if (result == null)
                {
                    return ApiResponseDTO<CommentDescriptorDTO?>.Error("Comment descriptor not found");
                }
                return ApiResponseDTO<CommentDescriptorDTO?>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CommentDescriptorDTO?>.Error($"Error retrieving comment descriptor: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> InsertCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor)
        {
            try
            {
                // Validation
                if (commentDescriptor.AcademicYear <= 0)
                {
                    // The checks run in a fixed order and the first one that fails decides the
                    // message: AcademicYear 0 with an empty Term returns "Academic Year is
                    // required" and never reports Term. Zero and negative years are both rejected.
                    return ApiResponseDTO<int>.Error("Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.Term))
                {
                    return ApiResponseDTO<int>.Error("Term is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.Class))
                {
                    return ApiResponseDTO<int>.Error("Class is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.CommentType))
                {
                    return ApiResponseDTO<int>.Error("Comment Type is required");
                }

                // No repository call happens unless all four checks pass; the int the repository
                // returns is passed back unchanged inside Ok.
                var result = await _repository.InsertCommentDescriptorAsync(commentDescriptor);
                return ApiResponseDTO<int>.Ok(result, "Comment descriptor created successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error creating comment descriptor: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor)
        {
            try
            {
                if (commentDescriptor.CommentDescriptorId <= 0)
                {
                    // The id check runs before the field checks, so an update with id 0 and
                    // missing fields reports only the id. The four field checks below match
                    // InsertCommentDescriptorAsync and should be changed together with it.
                    return ApiResponseDTO<bool>.Error("Comment Descriptor ID is required for update");
                }

                // Validation
                if (commentDescriptor.AcademicYear <= 0)
                {
                    return ApiResponseDTO<bool>.Error("Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.Term))
                {
                    return ApiResponseDTO<bool>.Error("Term is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.Class))
                {
                    return ApiResponseDTO<bool>.Error("Class is required");
                }

                if (string.IsNullOrWhiteSpace(commentDescriptor.CommentType))
                {
                    return ApiResponseDTO<bool>.Error("Comment Type is required");
                }

                var result = await _repository.UpdateCommentDescriptorAsync(commentDescriptor);
                // The repository's false result, for a row that was not found or not changed,
                // becomes an Error. Ok always carries true.
                if (!result)
                {
                    return ApiResponseDTO<bool>.Error("Failed to update comment descriptor");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment descriptor updated successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating comment descriptor: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteCommentDescriptorAsync(int commentDescriptorId, bool softDelete = true)
        {
            try
            {
                // softDelete defaults to true and goes straight to the repository, which decides
                // what a soft delete means; this layer only maps its bool.
                var result = await _repository.DeleteCommentDescriptorAsync(commentDescriptorId, softDelete);
                if (!result)
                {
                    // One message covers both a missing id and a refused delete, because the
                    // repository returns only a bool.
                    return ApiResponseDTO<bool>.Error("Comment descriptor not found or could not be deleted");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment descriptor deleted successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting comment descriptor: {ex.Message}");
            }
        }

        // Comment Text Services
        public async Task<ApiResponseDTO<List<CommentTextDTO>>> GetCommentTextsByDescriptorAsync(int commentDescriptorId)
        {
            try
            {
                // Passes the id through without checking it, so an id of 0 or less reaches the
                // repository and usually comes back as an empty list wrapped in Ok.
                var result = await _repository.GetCommentTextsByDescriptorAsync(commentDescriptorId);
                return ApiResponseDTO<List<CommentTextDTO>>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<CommentTextDTO>>.Error($"Error retrieving comment texts: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<CommentTextDTO?>> GetCommentTextByIdAsync(int commentTextId)
        {
            try
            {
                var result = await _repository.GetCommentTextByIdAsync(commentTextId);
                // As with descriptors, a missing text is an Error rather than Ok(null).
                if (result == null)
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("Comment text not found");
                }
                return ApiResponseDTO<CommentTextDTO?>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CommentTextDTO?>.Error($"Error retrieving comment text: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> InsertCommentTextAsync(CommentTextDTO commentText)
        {
            try
            {
                // Validation
                if (commentText.CommentDescriptorId <= 0)
                {
                    // The descriptor id is checked only for being positive, not for existing;
                    // CommentDescriptorExistsAsync is the separate call that checks existence.
                    return ApiResponseDTO<int>.Error("Comment Descriptor ID is required");
                }

                if (string.IsNullOrWhiteSpace(commentText.CommentText))
                {
                    return ApiResponseDTO<int>.Error("Comment text is required");
                }

                // The range must be strictly increasing, so MinMark 50 with MaxMark 50 is rejected
                // and 40 with 49 passes. Overlap with other texts under the same descriptor is not
                // checked here; ValidateMarkRangesAsync reports on that separately.
                if (commentText.MinMark >= commentText.MaxMark)
                {
                    return ApiResponseDTO<int>.Error("Minimum mark must be less than maximum mark");
                }

                var result = await _repository.InsertCommentTextAsync(commentText);
                return ApiResponseDTO<int>.Ok(result, "Comment text created successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error creating comment text: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateCommentTextAsync(CommentTextDTO commentText)
        {
            try
            {
                // Unlike InsertCommentTextAsync, this path checks CommentTextId but not
                // CommentDescriptorId, so the descriptor link is left to the repository.
                if (commentText.CommentTextId <= 0)
                {
                    return ApiResponseDTO<bool>.Error("Comment Text ID is required for update");
                }

                if (string.IsNullOrWhiteSpace(commentText.CommentText))
                {
                    return ApiResponseDTO<bool>.Error("Comment text is required");
                }

                // Same strict rule as on insert: MinMark must be below MaxMark, so equal marks
                // fail.
                if (commentText.MinMark >= commentText.MaxMark)
                {
                    return ApiResponseDTO<bool>.Error("Minimum mark must be less than maximum mark");
                }

                var result = await _repository.UpdateCommentTextAsync(commentText);
                // A false result from the repository is turned into an Error, so Ok here always
                // means a row was updated.
                if (!result)
                {
                    return ApiResponseDTO<bool>.Error("Failed to update comment text");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment text updated successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating comment text: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteCommentTextAsync(int commentTextId, bool softDelete = true)
        {
            try
            {
                // Same soft-delete default and bool mapping as DeleteCommentDescriptorAsync.
                var result = await _repository.DeleteCommentTextAsync(commentTextId, softDelete);
                if (!result)
                {
                    return ApiResponseDTO<bool>.Error("Comment text not found or could not be deleted");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment text deleted successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting comment text: {ex.Message}");
            }
        }

        // Business Logic Services
        public async Task<ApiResponseDTO<CommentTextDTO?>> GetCommentByMarkAsync(CommentByMarkRequestDTO request)
        {
            // Looks up the comment text whose mark range fits the request. The same four fields as
            // a descriptor are required, but the mark itself is not range-checked here; matching
            // it to a range is left entirely to the repository.
            try
            {
                if (request.AcademicYear <= 0)
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(request.Term))
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("Term is required");
                }

                if (string.IsNullOrWhiteSpace(request.Class))
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("Class is required");
                }

                if (string.IsNullOrWhiteSpace(request.CommentType))
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("Comment Type is required");
                }

                var result = await _repository.GetCommentByMarkAsync(request);
                // No matching range is reported as an Error, so a caller tells "no comment for
                // this mark" apart from a failure only by the message text.
                if (result == null)
                {
                    return ApiResponseDTO<CommentTextDTO?>.Error("No comment found for the given mark range");
                }
                return ApiResponseDTO<CommentTextDTO?>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CommentTextDTO?>.Error($"Error getting comment by mark: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<CommentTypeDTO>>> GetCommentTypesAsync()
        {
            try
            {
                // Takes no input, so the only failure path is an exception from the repository.
                var result = await _repository.GetCommentTypesAsync();
                return ApiResponseDTO<List<CommentTypeDTO>>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<CommentTypeDTO>>.Error($"Error retrieving comment types: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<CommentTypeDTO?>> GetCommentTypeByIdAsync(int commentTypeId)
        {
            try
            {
                // A missing type gives an Error, matching the other by-id lookups.
                var result = await _repository.GetCommentTypeByIdAsync(commentTypeId);
                if (result == null)
                {
                    return ApiResponseDTO<CommentTypeDTO?>.Error("Comment type not found");
                }
                return ApiResponseDTO<CommentTypeDTO?>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CommentTypeDTO?>.Error($"Error retrieving comment type: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> InsertCommentTypeAsync(CommentTypeDTO commentType)
        {
            try
            {
                // Only the name is required; nothing else on the DTO is checked before insert.
                if (string.IsNullOrWhiteSpace(commentType.CommentType))
                {
                    return ApiResponseDTO<int>.Error("Comment type name is required");
                }

                var result = await _repository.InsertCommentTypeAsync(commentType);
                return ApiResponseDTO<int>.Ok(result, "Comment type created successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error creating comment type: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateCommentTypeAsync(CommentTypeDTO commentType)
        {
            try
            {
                // The id is checked before the name, so an update with id 0 and a blank name
                // reports only the id.
                if (commentType.CommentTypeId <= 0)
                {
                    return ApiResponseDTO<bool>.Error("Comment Type ID is required for update");
                }

                if (string.IsNullOrWhiteSpace(commentType.CommentType))
                {
                    return ApiResponseDTO<bool>.Error("Comment type name is required");
                }

                var result = await _repository.UpdateCommentTypeAsync(commentType);
                if (!result)
                {
                    return ApiResponseDTO<bool>.Error("Failed to update comment type");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment type updated successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating comment type: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteCommentTypeAsync(int commentTypeId, bool forceDelete = false)
        {
            try
            {
                // forceDelete defaults to false, the opposite default from the softDelete flags on
                // descriptors and texts; it goes to the repository unchanged.
                var result = await _repository.DeleteCommentTypeAsync(commentTypeId, forceDelete);
                if (!result)
                {
                    return ApiResponseDTO<bool>.Error("Comment type not found or could not be deleted");
                }
                return ApiResponseDTO<bool>.Ok(true, "Comment type deleted successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting comment type: {ex.Message}");
            }
        }

        // Utility Services
        public async Task<ApiResponseDTO<Dictionary<string, List<string>>>> GetFilterOptionsAsync()
        {
            // Returns whatever dictionary the repository builds, including an empty one, inside
            // Ok.
            try
            {
                var result = await _repository.GetFilterOptionsAsync();
                return ApiResponseDTO<Dictionary<string, List<string>>>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<Dictionary<string, List<string>>>.Error($"Error retrieving filter options: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> BulkInsertCommentsAsync(CommentBulkInsertDTO bulkDTO)
        {
            try
            {
                // Validation
                if (bulkDTO.AcademicYear <= 0)
                {
                    // The header fields are checked in the same order as on a single descriptor
                    // insert, then the comment list.
                    return ApiResponseDTO<int>.Error("Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(bulkDTO.Term))
                {
                    return ApiResponseDTO<int>.Error("Term is required");
                }

                if (string.IsNullOrWhiteSpace(bulkDTO.Class))
                {
                    return ApiResponseDTO<int>.Error("Class is required");
                }

                if (string.IsNullOrWhiteSpace(bulkDTO.CommentType))
                {
                    return ApiResponseDTO<int>.Error("Comment Type is required");
                }

                // A null list and an empty list get the same message; the individual comments in
                // the list are not checked here, so their mark ranges and texts are left to the
                // repository.
                if (bulkDTO.Comments == null || bulkDTO.Comments.Count == 0)
                {
                    return ApiResponseDTO<int>.Error("At least one comment is required");
                }

                var result = await _repository.BulkInsertCommentsAsync(bulkDTO);
                // The repository count goes into both the value and the message, so 5 gives "5
                // comments inserted successfully" and 0 gives "0 comments inserted successfully"
                // as an Ok.
                return ApiResponseDTO<int>.Ok(result, $"{result} comments inserted successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error bulk inserting comments: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> CopyCommentsBetweenPeriodsAsync(CommentCopyDTO copyDTO)
        {
            try
            {
                // Validation
                if (copyDTO.SourceAcademicYear <= 0)
                {
                    // Seven checks run in order, source fields before target fields. A source
                    // comment type is required, but no target comment type is checked, so that
                    // field reaches the repository as given.
                    return ApiResponseDTO<int>.Error("Source Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(copyDTO.SourceTerm))
                {
                    return ApiResponseDTO<int>.Error("Source Term is required");
                }

                if (string.IsNullOrWhiteSpace(copyDTO.SourceClass))
                {
                    return ApiResponseDTO<int>.Error("Source Class is required");
                }

                if (string.IsNullOrWhiteSpace(copyDTO.SourceCommentType))
                {
                    return ApiResponseDTO<int>.Error("Source Comment Type is required");
                }

                if (copyDTO.TargetAcademicYear <= 0)
                {
                    return ApiResponseDTO<int>.Error("Target Academic Year is required");
                }

                if (string.IsNullOrWhiteSpace(copyDTO.TargetTerm))
                {
                    return ApiResponseDTO<int>.Error("Target Term is required");
                }

                if (string.IsNullOrWhiteSpace(copyDTO.TargetClass))
                {
                    return ApiResponseDTO<int>.Error("Target Class is required");
                }

                var result = await _repository.CopyCommentsBetweenPeriodsAsync(copyDTO);
                // A copy that matches nothing still returns Ok, for example "0 comments copied
                // successfully"; callers that need at least one copy must check the returned
                // count.
                return ApiResponseDTO<int>.Ok(result, $"{result} comments copied successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error copying comments: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> BulkUpdateCommentsAsync(List<CommentTextDTO> commentTexts)
        {
            try
            {
                // Only an empty or null list is rejected; each item's id and mark range goes to
                // the repository unchecked, unlike the single UpdateCommentTextAsync path.
                if (commentTexts == null || commentTexts.Count == 0)
                {
                    return ApiResponseDTO<bool>.Error("No comments to update");
                }

                var result = await _repository.BulkUpdateCommentsAsync(commentTexts);
                // The repository's bool is wrapped in Ok as is, so false still gives an Ok
                // response with the success message; callers must read the value, not just the Ok
                // status.
                return ApiResponseDTO<bool>.Ok(result, "Comments updated successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error bulk updating comments: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> BulkDeleteCommentsAsync(List<int> commentTextIds)
        {
            try
            {
                if (commentTextIds == null || commentTextIds.Count == 0)
                {
                    return ApiResponseDTO<bool>.Error("No comments to delete");
                }

                // As with bulk update, the bool comes back inside Ok whatever its value, and the
                // ids are not checked for being positive or unique.
                var result = await _repository.BulkDeleteCommentsAsync(commentTextIds);
                return ApiResponseDTO<bool>.Ok(result, "Comments deleted successfully");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error bulk deleting comments: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<ValidationResultDTO>> ValidateMarkRangesAsync(int commentDescriptorId)
        {
            try
            {
                var result = await _repository.ValidateMarkRangesAsync(commentDescriptorId);
                // The check itself always returns Ok, and only the message changes with IsValid;
                // the issues are read from the returned ValidationResultDTO.
                return ApiResponseDTO<ValidationResultDTO>.Ok(result, result.IsValid ? "Mark ranges are valid" : "Mark range issues detected");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<ValidationResultDTO>.Error($"Error validating mark ranges: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> CommentDescriptorExistsAsync(int commentDescriptorId)
        {
            try
            {
                // A missing descriptor comes back as Ok(false), not as an Error, so Error here
                // means only that the check itself threw.
                var result = await _repository.CommentDescriptorExistsAsync(commentDescriptorId);
                return ApiResponseDTO<bool>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error checking comment descriptor: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> CommentTextExistsAsync(int commentTextId)
        {
            try
            {
                // Same rule as the descriptor check: Ok(false) means not found, and Error means an
                // exception.
                var result = await _repository.CommentTextExistsAsync(commentTextId);
                return ApiResponseDTO<bool>.Ok(result);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error checking comment text: {ex.Message}");
            }
        }
    }
}
