/*
 * The asynchronous contract for public holidays, held as PublicHolidayDto records with CRUD by int
 * holiday id and queries by academic year or by year plus term.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IPublicHolidayRepository
    {
        // CRUD Operations
        Task<int> CreatePublicHolidayAsync(PublicHolidayDto holiday);
        /// <summary>
        /// The update returns a plain Task, so it reports no result value to the caller.
        /// </summary>
        Task UpdatePublicHolidayAsync(int holidayId, PublicHolidayDto holiday);
        Task DeletePublicHolidayAsync(int holidayId);
        Task<PublicHolidayDto> GetPublicHolidayByIdAsync(int holidayId);

        // Query Operations
        Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByAcademicYearAsync(string academicYear);
        Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByTermAsync(string academicYear, string term);
    }
}
