/*
 * Forwards every public holiday operation straight to the repository, taking and returning
 * PublicHolidayDto with no mapping, validation or logging in between.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvoVik.DTOs.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment
{
    public class PublicHolidayService : IPublicHolidayService
    {
        private readonly IPublicHolidayRepository _repo;
        public PublicHolidayService(IPublicHolidayRepository repo)
        {
            _repo = repo;
        }
        public async Task<int> CreatePublicHolidayAsync(PublicHolidayDto holiday)
        {
            return await _repo.CreatePublicHolidayAsync(holiday);
        }
        /// <summary>
        /// Update and delete return no result, so unlike the bool and null results of the paper and
        /// subject services, a caller cannot tell from this layer whether any holiday matched
        /// holidayId.
        /// </summary>
        public async Task UpdatePublicHolidayAsync(int holidayId, PublicHolidayDto holiday)
        {
            await _repo.UpdatePublicHolidayAsync(holidayId, holiday);
        }
        public async Task DeletePublicHolidayAsync(int holidayId)
        {
            await _repo.DeletePublicHolidayAsync(holidayId);
        }
        public async Task<PublicHolidayDto?> GetPublicHolidayByIdAsync(int holidayId)
        {
            return await _repo.GetPublicHolidayByIdAsync(holidayId);
        }
        public async Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByAcademicYearAsync(string academicYear)
        {
            return await _repo.GetPublicHolidaysByAcademicYearAsync(academicYear);
        }
        public async Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByTermAsync(string academicYear, string term)
        {
            return await _repo.GetPublicHolidaysByTermAsync(academicYear, term);
        }
    }
}
