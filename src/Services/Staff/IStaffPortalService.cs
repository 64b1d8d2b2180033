/*
 * Declares the staff portal contract: an identity check by staff number and telephone, account
 * signup and login, staff review of pending signups, and saving attendance for one lesson. Each
 * method takes an optional cancellation token.
 */
using LanvoVik.DTOs.Staff;

namespace LanvoVik.Services.Staff
{
    public interface IStaffPortalService
    {
        Task<StaffPortalVerifiedDto> VerifyStaffAsync(
            string staffNumber,
            string telephone,
            CancellationToken ct = default);

        Task<StaffPortalSignupResultDto> SignupAsync(
            int staffId,
            string username,
            string password,
            CancellationToken ct = default);

        Task<StaffPortalLoginResultDto> LoginAsync(
            string username,
            string password,
            CancellationToken ct = default);

        Task<List<StaffPortalPendingSignupDto>> GetPendingSignupsAsync(
            CancellationToken ct = default);

        /// <summary>
        /// Returns a bare Task, so no outcome value comes back. The status is passed as a free
        /// string.
        /// </summary>
        Task SetSignupStatusAsync(
            int accountId,
            string status,
            string username,
            CancellationToken ct = default);

        /// <summary>
        /// One call carries the whole lesson context and the list of records. That context is the
        /// allocation and termly ids, class, stream, category, optional section and period, and the
        /// date.
        /// </summary>
        Task<int> SaveLessonAttendanceAsync(
            int staffAllocationId,
            int staffTermlyId,
            string academicYear,
            string term,
            string subjectCode,
            string className,
            string stream,
            string category,
            string? section,
            DateTime lessonDate,
            int? periodId,
            string username,
            IReadOnlyList<StaffLessonAttendanceRecordDto> records,
            CancellationToken ct = default);
    }
}
