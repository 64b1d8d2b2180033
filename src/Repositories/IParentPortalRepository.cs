/*
 * Data access for the parent portal. Dashboard and student lists are scoped by parent, academic
 * year and term. AuthorizeStudentAsync turns a parent and student number into an authorization
 * object. Attendance, assessment and timetable take a studentTermId, and the three finance calls
 * take that authorization object, which only AuthorizeStudentAsync returns here, so callers obtain
 * it first.
 */
using LanvoVik.DTOs;

namespace LanvoVik.Repositories
{
    public interface IParentPortalRepository
    {
        // ================= DASHBOARD =================

        Task<ParentPortalDashboardDTO> GetDashboardAsync(int parentId, string academicYear, string term);

        // ================= STUDENTS =================

        Task<List<ParentPortalStudentDTO>> GetStudentsAsync(int parentId, string academicYear, string term);

        /// <summary>
        /// This is the only member that takes a student number.
        /// </summary>
        Task<ParentPortalAuthorizationDTO> AuthorizeStudentAsync(int parentId, string studentNumber, string academicYear, string term);

        // ================= ATTENDANCE =================

        Task<List<ParentPortalAttendanceDTO>> GetAttendanceAsync(int studentTermId, DateTime? startDate = null, DateTime? endDate = null);

        // ================= ASSESSMENT =================

        Task<List<ParentPortalAssessmentDTO>> GetAssessmentAsync(int studentTermId);

        // ================= FINANCE =================

        Task<ParentPortalFinanceDTO> GetFinanceAsync(ParentPortalAuthorizationDTO authorization);

        /// <summary>
        /// Fee charges and payments take the same authorization object as the finance summary
        /// rather than a studentTermId.
        /// </summary>
        Task<List<ParentPortalFeeChargeDTO>> GetFeeChargesAsync(ParentPortalAuthorizationDTO authorization);

        Task<List<ParentPortalPaymentDTO>> GetPaymentsAsync(ParentPortalAuthorizationDTO authorization);

        // ================= TIMETABLE =================

        Task<List<ParentPortalTimetableDTO>> GetTimetableAsync(int studentTermId);
    }
}
