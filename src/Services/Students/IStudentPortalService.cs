/*
 * Declares the student portal contract: login, profile lookup, staff provisioning of credentials,
 * and password change. Each result is wrapped in ApiResponseDTO, and each method takes an optional
 * cancellation token.
 */
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Students;

namespace LanvoVik.Services.Students
{
    public interface IStudentPortalService
    {
        Task<ApiResponseDTO<StudentPortalLoginResponse>> LoginAsync(
            StudentPortalLoginRequest request,
            CancellationToken ct = default);

        /// <summary>
        /// The profile is looked up by student number alone.
        /// </summary>
        Task<ApiResponseDTO<StudentPortalProfileDto>> GetProfileAsync(
            string studentNumber,
            CancellationToken ct = default);

        /// <summary>Admin: create/update credentials the student can use on the portal.</summary>
        Task<ApiResponseDTO<object>> ProvisionAsync(
            StudentPortalProvisionRequest request,
            CancellationToken ct = default);

        /// <summary>Student: change own password.</summary>
        Task<ApiResponseDTO<object>> ChangePasswordAsync(
            string studentNumber,
            StudentPortalChangePasswordRequest request,
            CancellationToken ct = default);
    }
}
