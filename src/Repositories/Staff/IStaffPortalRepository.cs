/*
 * Declares the staff portal's data access: checking a staff number against a telephone, signup
 * accounts and their approval, login lookup, session loading, and saving lesson attendance. Every
 * method accepts an optional CancellationToken.
 */
using LanvoVik.DTOs.Staff;

namespace LanvoVik.Repositories.Staff
{
    public interface IStaffPortalRepository
    {
        /// <summary>
        /// Verify, account and login lookups return nullable DTOs, so callers must handle the case
        /// where no record is returned.
        /// </summary>
        Task<StaffPortalVerifiedDto?> VerifyStaffAsync(string staffNumber, string telephone, CancellationToken ct = default);

        /// <summary>
        /// Takes a staff id and a username together in one lookup.
        /// </summary>
        Task<StaffPortalAccountDto?> GetAccountByStaffOrUsernameAsync(int staffId, string username, CancellationToken ct = default);

        Task<int> CreateSignupAsync(StaffPortalSignupCreateDto request, CancellationToken ct = default);

        Task<StaffPortalLoginAccountDto?> GetLoginAccountAsync(string username, CancellationToken ct = default);

        Task<StaffPortalSessionDto> GetSessionAsync(int staffId, CancellationToken ct = default);

        /// <summary>
        /// status is a plain string, and touchLogin is a separate flag passed alongside it.
        /// </summary>
        Task UpdateLoginStateAsync(int accountId, string status, bool touchLogin, CancellationToken ct = default);

        Task<List<StaffPortalPendingSignupDto>> GetPendingSignupsAsync(CancellationToken ct = default);

        Task SetSignupStatusAsync(int accountId, string status, string username, CancellationToken ct = default);

        /// <summary>
        /// A lesson is identified by allocation, termly staff id, year, term, subject, class and
        /// date, with stream, category, section and periodId optional. The per-student records
        /// arrive as a read-only list, and the call returns an int.
        /// </summary>
        Task<int> SaveLessonAttendanceAsync(
            int staffAllocationId,
            int staffTermlyId,
            string academicYear,
            string term,
            string subjectCode,
            string className,
            string? stream,
            string? category,
            string? section,
            DateTime lessonDate,
            int? periodId,
            string username,
            IReadOnlyList<StaffLessonAttendanceRecordDto> records,
            CancellationToken ct = default);
    }
}
