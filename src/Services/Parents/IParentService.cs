/*
 * Declares parent management for staff and the online parent portal. Staff-side members maintain
 * parents and the parent-student links. Portal members cover registration, login, profile,
 * dashboard, student link requests, and staff review of pending registrations and link requests.
 * Nearly every result is wrapped in ApiResponseDTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Parents;

namespace LanvoVik.Services.Parents
{
    public interface IParentService
    {
        Task<ApiResponseDTO<List<ParentDTO>>> GetParentsAsync(string? searchTerm = null);
        Task<ApiResponseDTO<ParentDTO>> GetParentByIdAsync(int parentId);
        Task<ApiResponseDTO<List<ParentStudentDTO>>> GetStudentParentsAsync(string studentNumber);
        Task<ApiResponseDTO<List<ParentStudentDTO>>> GetParentStudentsAsync(int parentId);

        Task<ApiResponseDTO<int>> CreateParentAsync(CreateParentDTO dto);
        Task<ApiResponseDTO<bool>> AddExistingParentToStudentAsync(int parentId, AddExistingParentDTO dto);
        Task<ApiResponseDTO<bool>> UpdateParentAsync(UpdateParentDTO dto);
        /// <summary>
        /// Link-level operations such as update, remove, restore and set-primary take a
        /// parentStudentId, while parent-level deactivate and restore take a parentId.
        /// </summary>
        Task<ApiResponseDTO<bool>> UpdateParentStudentAsync(int parentStudentId, UpdateParentStudentDTO dto);
        Task<ApiResponseDTO<bool>> RemoveParentFromStudentAsync(int parentStudentId);
        Task<ApiResponseDTO<bool>> RestoreParentStudentAsync(int parentStudentId);
        Task<ApiResponseDTO<bool>> SetPrimaryParentAsync(int parentStudentId);
        Task<ApiResponseDTO<bool>> DeactivateParentAsync(int parentId);
        Task<ApiResponseDTO<bool>> RestoreParentAsync(int parentId);

        // Online Parent Portal (Phase 1)
        Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentRegisterAsync(OnlineParentRegisterDTO dto);
        Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentLoginAsync(OnlineParentLoginDTO dto);
        Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentGetProfileAsync(int parentId);
        /// <summary>
        /// Academic year and term are optional, so the dashboard can be requested without naming
        /// them.
        /// </summary>
        Task<ApiResponseDTO<ParentDashboardDTO>> OnlineParentGetDashboardAsync(int parentId, string? academicYear = null, string? term = null);
        Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetStudentsAsync(int parentId);
        Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetPendingStudentRequestsAsync(int parentId);
        /// <summary>
        /// The staff views of pending registrations and pending link requests take no parentId,
        /// unlike the parent's own pending list.
        /// </summary>
        Task<ApiResponseDTO<List<OnlineParentDTO>>> OnlineParentGetPendingRegistrationsAsync();
        Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetPendingStudentRequestsForAdminAsync();
        Task<ApiResponseDTO<bool>> OnlineParentApproveAsync(int parentId);
        Task<ApiResponseDTO<bool>> OnlineParentRejectAsync(int parentId);

        // Student association flow (after login / existing parent login)
        Task<ApiResponseDTO<bool>> OnlineParentRequestStudentAsync(int parentId, OnlineParentStudentRequestDTO dto);

        // Admin approves / rejects a parent-requested student link
        Task<ApiResponseDTO<bool>> OnlineParentApproveStudentAsync(int parentStudentId);
        Task<ApiResponseDTO<bool>> OnlineParentRejectStudentAsync(int parentStudentId);
        Task<ApiResponseDTO<bool>> OnlineParentRevokeStudentAsync(int parentStudentId);

        // Parent cancels their own pending request
        Task<ApiResponseDTO<bool>> OnlineParentCancelStudentRequestAsync(int parentId, int parentStudentId);

        // Online Parent Portal (Phase 2)
        Task<ApiResponseDTO<bool>> OnlineParentChangePasswordAsync(int parentId, OnlineParentPasswordChangeDTO dto);
        Task<ApiResponseDTO<int>> OnlineParentExpirePendingAsync();
        /// <summary>
        /// The only member here that returns its DTO directly rather than wrapped in
        /// ApiResponseDTO. Phone number and username are both nullable.
        /// </summary>
        Task<OnlineParentRegistrationStatusDTO> OnlineParentGetRegistrationStatusAsync(string? phoneNumber, string? username);

        /// <summary>
        /// Takes a parentId and a student number, plus an optional year and term, and returns a
        /// ParentStudentAuthorizationDTO for that pairing.
        /// </summary>
        Task<ApiResponseDTO<ParentStudentAuthorizationDTO>> OnlineParentResolveStudentAsync(int parentId, string studentNumber, string? academicYear = null, string? term = null);
    }
}
