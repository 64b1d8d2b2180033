/*
 * Validates grade descriptors and grade remarks, passes them to the grade scale repository and
 * wraps every result in an ApiResponseDTO. Each method catches any exception and returns it as an
 * Error response with a short prefix and the exception's message, so callers see failures only
 * through the response object. Validation stops at the first failed check without calling the
 * repository. A false result from the repository becomes an Error response.
 */
namespace LanvoVik.Services
{
    public class GradeScaleService : IGradeScaleService
    {
        /// <summary>
        /// This is the only dependency; every method sends its storage work here and keeps no state
        /// or cache of its own.
        /// </summary>
        private readonly LanvoVik.Repositories.IGradeScaleRepository _repository;

        public GradeScaleService(LanvoVik.Repositories.IGradeScaleRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The filter defaults to null and is passed on unchanged, so what a null filter means is
        /// up to the repository; whatever list comes back, even an empty one, is returned as Ok.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeDescriptorDTO>>> GetDescriptorsAsync(LanvoVik.DTOs.Admin.GradeScaleFilterDTO filter = null)
        {
            try
            {
                System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeDescriptorDTO> descriptors = await _repository.GetDescriptorsAsync(filter);
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeDescriptorDTO>>.Ok(descriptors, "Operation successful");
            }
            catch (System.Exception ex)
            {
                // The exception's message is copied into the response text and the exception
                // itself goes no further, so its type and stack trace are not available to the
                // caller.
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeDescriptorDTO>>.Error("Error retrieving descriptors: " + ex.Message);
            }
        }

        /// <summary>
        /// A missing descriptor is reported with the same Error shape as a failure, so a caller can
        /// tell them apart only by the message text.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<LanvoVik.DTOs.Admin.GradeDescriptorDTO>> GetDescriptorByIdAsync(int descriptorId)
        {
            try
            {
                LanvoVik.DTOs.Admin.GradeDescriptorDTO descriptor = await _repository.GetDescriptorByIdAsync(descriptorId);

                if (descriptor == null)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<LanvoVik.DTOs.Admin.GradeDescriptorDTO>.Error("Descriptor not found");
                }

                return LanvoVik.DTOs.Common.ApiResponseDTO<LanvoVik.DTOs.Admin.GradeDescriptorDTO>.Ok(descriptor, "Operation successful");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<LanvoVik.DTOs.Admin.GradeDescriptorDTO>.Error("Error retrieving descriptor: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks run in the order Grade, DescriptorName, GradeLevel, then marks, and only the
        /// first failure is reported; DescriptorId is not checked, and the id returned is the one
        /// the repository gives back.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<int>> InsertDescriptorAsync(LanvoVik.DTOs.Admin.GradeDescriptorDTO descriptor)
        {
            try
            {
                // Validate input
                if (string.IsNullOrWhiteSpace(descriptor.Grade))
                {
                    // A null descriptor throws at this first property read and comes back through
                    // the catch as "Error creating descriptor: " followed by the exception
                    // message.
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Grade is required");
                }

                if (string.IsNullOrWhiteSpace(descriptor.DescriptorName))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Descriptor Name is required");
                }

                if (string.IsNullOrWhiteSpace(descriptor.GradeLevel))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Grade Level is required");
                }

                // Equal marks are rejected as well as reversed ones: MinMark 50 with MaxMark 50
                // fails, while 40 and 50 pass.
                if (descriptor.MinMark >= descriptor.MaxMark)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Minimum mark must be less than maximum mark");
                }

                int descriptorId = await _repository.InsertDescriptorAsync(descriptor);
                return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Ok(descriptorId, "Descriptor created successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Error creating descriptor: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same rules as the insert, but a positive DescriptorId is checked first, so a
        /// zero or negative id is rejected before any other field is read.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<bool>> UpdateDescriptorAsync(LanvoVik.DTOs.Admin.GradeDescriptorDTO descriptor)
        {
            try
            {
                // Validate input
                if (descriptor.DescriptorId <= 0)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Descriptor ID is required for update");
                }

                if (string.IsNullOrWhiteSpace(descriptor.Grade))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Grade is required");
                }

                if (string.IsNullOrWhiteSpace(descriptor.DescriptorName))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Descriptor Name is required");
                }

                if (string.IsNullOrWhiteSpace(descriptor.GradeLevel))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Grade Level is required");
                }

                if (descriptor.MinMark >= descriptor.MaxMark)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Minimum mark must be less than maximum mark");
                }

                bool success = await _repository.UpdateDescriptorAsync(descriptor);
                // A false result gives a generic failure message rather than "not found", unlike
                // DeleteDescriptorAsync, which reads false as not found.
                if (!success)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Failed to update descriptor");
                }

                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Ok(true, "Descriptor updated successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Error updating descriptor: " + ex.Message);
            }
        }

        /// <summary>
        /// The id is not checked before the repository call; a zero or negative id still goes to
        /// the repository, and a false result is reported as "Descriptor not found".
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<bool>> DeleteDescriptorAsync(int descriptorId)
        {
            try
            {
                bool success = await _repository.DeleteDescriptorAsync(descriptorId);

                if (!success)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Descriptor not found");
                }

                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Ok(true, "Descriptor deleted successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Error deleting descriptor: " + ex.Message);
            }
        }

        /// <summary>
        /// The descriptor id is passed on unchecked, and whatever list the repository returns is
        /// wrapped as Ok.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeRemarkDTO>>> GetRemarksByDescriptorAsync(int descriptorId)
        {
            try
            {
                System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeRemarkDTO> remarks = await _repository.GetRemarksByDescriptorAsync(descriptorId);
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeRemarkDTO>>.Ok(remarks, "Operation successful");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.List<LanvoVik.DTOs.Admin.GradeRemarkDTO>>.Error("Error retrieving remarks: " + ex.Message);
            }
        }

        /// <summary>
        /// Remark checks run marks first, then text, then descriptor id, an order that differs from
        /// the descriptor methods, so a remark with bad marks and empty text reports only the marks
        /// error.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<int>> InsertRemarkAsync(LanvoVik.DTOs.Admin.GradeRemarkDTO remark)
        {
            try
            {
                // Validate input
                if (remark.MinMark >= remark.MaxMark)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Minimum mark must be less than maximum mark");
                }

                if (string.IsNullOrWhiteSpace(remark.RemarkText))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Remark text is required");
                }

                // A remark must point to its descriptor by a positive id; whether that descriptor
                // exists is left to the repository.
                if (remark.DescriptorId <= 0)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Descriptor ID is required");
                }

                // The repository is reached only after all three checks pass, and the id it
                // returns becomes the response data.
                int remarkId = await _repository.InsertRemarkAsync(remark);
                return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Ok(remarkId, "Remark created successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<int>.Error("Error creating remark: " + ex.Message);
            }
        }

        /// <summary>
        /// A positive RemarkId is required first; then the same three checks as InsertRemarkAsync
        /// run in the same order.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<bool>> UpdateRemarkAsync(LanvoVik.DTOs.Admin.GradeRemarkDTO remark)
        {
            try
            {
                // Validate input
                if (remark.RemarkId <= 0)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Remark ID is required for update");
                }

                if (remark.MinMark >= remark.MaxMark)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Minimum mark must be less than maximum mark");
                }

                if (string.IsNullOrWhiteSpace(remark.RemarkText))
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Remark text is required");
                }

                if (remark.DescriptorId <= 0)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Descriptor ID is required");
                }

                bool success = await _repository.UpdateRemarkAsync(remark);
                // False from the repository is reported as a failed update, not as a missing
                // remark.
                if (!success)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Failed to update remark");
                }

                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Ok(true, "Remark updated successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Error updating remark: " + ex.Message);
            }
        }

        /// <summary>
        /// As with descriptors, a false result is taken to mean the remark was not found.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<bool>> DeleteRemarkAsync(int remarkId)
        {
            try
            {
                bool success = await _repository.DeleteRemarkAsync(remarkId);

                if (!success)
                {
                    return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Remark not found");
                }

                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Ok(true, "Remark deleted successfully");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<bool>.Error("Error deleting remark: " + ex.Message);
            }
        }

        /// <summary>
        /// The dictionary comes straight from the repository; its keys and lists are neither shaped
        /// nor checked here.
        /// </summary>
        public async System.Threading.Tasks.Task<LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>>> GetFilterOptionsAsync()
        {
            try
            {
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> options = await _repository.GetFilterOptionsAsync();
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>>.Ok(options, "Operation successful");
            }
            catch (System.Exception ex)
            {
                return LanvoVik.DTOs.Common.ApiResponseDTO<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>>.Error("Error retrieving filter options: " + ex.Message);
            }
        }
    }
}
