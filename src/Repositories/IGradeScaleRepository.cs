/*
 * Data access for grade descriptors and the remarks attached to each, with an optional filter on
 * listing and distinct filter values grouped by key.
 */
using LanvoVik.DTOs.Admin;

namespace LanvoVik.Repositories
{
    public interface IGradeScaleRepository
    {
        Task<List<GradeDescriptorDTO>> GetDescriptorsAsync(GradeScaleFilterDTO filter = null);

        Task<GradeDescriptorDTO> GetDescriptorByIdAsync(int descriptorId);

        Task<int> InsertDescriptorAsync(GradeDescriptorDTO descriptor);

        Task<bool> UpdateDescriptorAsync(GradeDescriptorDTO descriptor);

        Task<bool> DeleteDescriptorAsync(int descriptorId);

        /// <summary>
        /// Remarks are read per descriptor id, while update and delete work on the remark itself.
        /// </summary>
        Task<List<GradeRemarkDTO>> GetRemarksByDescriptorAsync(int descriptorId);

        Task<int> InsertRemarkAsync(GradeRemarkDTO remark);

        Task<bool> UpdateRemarkAsync(GradeRemarkDTO remark);

        Task<bool> DeleteRemarkAsync(int remarkId);

        Task<Dictionary<string, List<string>>> GetFilterOptionsAsync();
    }
}
