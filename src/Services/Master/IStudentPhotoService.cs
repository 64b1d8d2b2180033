/*
 * Declares queries for student photo listings, flat or grouped, the filter options for that grid,
 * and two helpers that build a photo folder from class and stream and a file name from the
 * student's names.
 */
using LanvoVik.DTOs.Master;

namespace LanvoVik.Services.Master
{
    public interface IStudentPhotoService
    {
        Task<IEnumerable<StudentPhotoGridItemDTO>> GetStudentsWithPhotoInfoAsync(
            int? lastStudentId = null, 
            int pageSize = 50, 
            string? search = null,
            string? status = null, 
            string? academicYear = null, 
            string? term = null, 
            string? className = null, 
            string? stream = null, 
            string? category = null);

        Task<IEnumerable<StudentPhotoGroupedDTO>> GetGroupedStudentPhotosAsync(
            string academicYear = null,
            string term = null,
            string className = null,
            string stream = null,
            string category = null);

        Task<PhotoGridFilterOptionsDTO> GetFilterOptionsAsync();

        /// <summary>
        /// Unlike the other members, these two are synchronous and return a plain string.
        /// </summary>
        string ComputePhotoDirectory(string className, string stream);

        string ComputePhotoFileName(string lastName, string firstName, string otherNames);
    }
}
