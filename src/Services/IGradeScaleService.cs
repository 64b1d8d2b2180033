/*
 * Declares grade scale management: grade descriptors, the remarks under each descriptor, and
 * filter options, with every result wrapped in ApiResponseDTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;

namespace LanvoVik.Services
{
    public interface IGradeScaleService
    {
        /// <summary>
        /// filter defaults to null, so the descriptor list can be requested without one.
        /// </summary>
        Task<ApiResponseDTO<List<GradeDescriptorDTO>>> GetDescriptorsAsync(GradeScaleFilterDTO? filter = null);
        Task<ApiResponseDTO<GradeDescriptorDTO>> GetDescriptorByIdAsync(int descriptorId);
        Task<ApiResponseDTO<int>> InsertDescriptorAsync(GradeDescriptorDTO descriptor);
        Task<ApiResponseDTO<bool>> UpdateDescriptorAsync(GradeDescriptorDTO descriptor);
        /// <summary>
        /// Deletes here take only the id, with no soft or force flag.
        /// </summary>
        Task<ApiResponseDTO<bool>> DeleteDescriptorAsync(int descriptorId);
        
        /// <summary>
        /// Remarks are read as a list per descriptor id, and no getter for a single remark by its
        /// own id is declared.
        /// </summary>
        Task<ApiResponseDTO<List<GradeRemarkDTO>>> GetRemarksByDescriptorAsync(int descriptorId);
        Task<ApiResponseDTO<int>> InsertRemarkAsync(GradeRemarkDTO remark);
        Task<ApiResponseDTO<bool>> UpdateRemarkAsync(GradeRemarkDTO remark);
        Task<ApiResponseDTO<bool>> DeleteRemarkAsync(int remarkId);
        
        Task<ApiResponseDTO<Dictionary<string, List<string>>>> GetFilterOptionsAsync();
    }
}
