using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

/// <summary>
/// Service interface for Public Holiday management
/// </summary>
public interface IPublicHolidayService
{
    /// <summary>
    /// Create a new public holiday
    /// </summary>
    /// <param name="holiday">Public holiday data</param>
    /// <returns>Created holiday ID</returns>
    Task<int> CreatePublicHolidayAsync(PublicHolidayDto holiday);

    /// <summary>
    /// Update an existing public holiday
    /// </summary>
    /// <param name="holidayId">Holiday ID to update</param>
    /// <param name="holiday">Updated holiday data</param>
    /// <returns>Task</returns>
    Task UpdatePublicHolidayAsync(int holidayId, PublicHolidayDto holiday);

    /// <summary>
    /// Delete a public holiday
    /// </summary>
    /// <param name="holidayId">Holiday ID to delete</param>
    /// <returns>Task</returns>
    Task DeletePublicHolidayAsync(int holidayId);

    /// <summary>
    /// Get public holiday by ID
    /// </summary>
    /// <param name="holidayId">Holiday ID</param>
    /// <returns>Holiday details or null</returns>
    Task<PublicHolidayDto?> GetPublicHolidayByIdAsync(int holidayId);

    /// <summary>
    /// Get all public holidays for academic year
    /// </summary>
    /// <param name="academicYear">Academic year</param>
    /// <returns>List of public holidays</returns>
    Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByAcademicYearAsync(string academicYear);

    /// <summary>
    /// Get public holidays for a specific term
    /// </summary>
    /// <param name="academicYear">Academic year</param>
    /// <param name="term">Term</param>
    /// <returns>List of public holidays in term</returns>
    Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByTermAsync(string academicYear, string term);
}
