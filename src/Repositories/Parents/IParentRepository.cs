/*
 * Declares parent data access in two parts: staff-side management of parents and their links to
 * students, and an online parent portal with registration, login, approval of parents and of
 * student links, and password changes. A parent is addressed by parentId and a parent–student link
 * by parentStudentId. Password hashes are passed in already computed.
 */
using System.Collections.Generic;
using LanvoVik.DTOs.Parents;

namespace LanvoVik.Repositories.Parents
{
    public interface IParentRepository
    {
        Task<List<ParentDTO>> GetParentsAsync(string? searchTerm = null);
        Task<ParentDTO> GetParentByIdAsync(int parentId);
        Task<List<ParentStudentDTO>> GetStudentParentsAsync(string studentNumber);
        Task<List<ParentStudentDTO>> GetParentStudentsAsync(int parentId);

        /// <summary>
        /// CreateParentAsync returns an int, while the other staff-side writes return bool.
        /// </summary>
        Task<int> CreateParentAsync(CreateParentDTO dto);
        Task<bool> AddExistingParentToStudentAsync(int parentId, AddExistingParentDTO dto);

        Task<bool> UpdateParentAsync(UpdateParentDTO dto);
        Task<bool> UpdateParentStudentAsync(int parentStudentId, UpdateParentStudentDTO dto);

        /// <summary>
        /// Removing and restoring act on one link by parentStudentId, and DeactivateParentAsync and
        /// RestoreParentAsync form the same pair for a whole parent.
        /// </summary>
        Task<bool> RemoveParentFromStudentAsync(int parentStudentId);
        Task<bool> RestoreParentStudentAsync(int parentStudentId);

        Task<bool> SetPrimaryParentAsync(int parentStudentId);

        Task<bool> DeactivateParentAsync(int parentId);
        Task<bool> RestoreParentAsync(int parentId);

        // --- Online parent portal ---
        Task<int> OnlineParentRegisterAsync(OnlineParentRegisterDTO dto, string passwordHash);
        /// <summary>
        /// No password is passed in, so any password check is done outside this call on the
        /// returned OnlineParentAuthDTO, which is null when nothing is returned.
        /// </summary>
        Task<OnlineParentAuthDTO?> OnlineParentLoginAsync(string phoneNumber, string? username);
        Task<OnlineParentDTO?> OnlineParentGetProfileAsync(int parentId);
        Task<List<ParentStudentDTO>> OnlineParentGetStudentsAsync(int parentId);
        /// <summary>
        /// academicYear and term default to null, so the dashboard can be requested with a parent
        /// id alone.
        /// </summary>
        Task<ParentDashboardDTO?> OnlineParentGetDashboardAsync(int parentId, string? academicYear = null, string? term = null);

        Task<List<ParentStudentDTO>> OnlineParentGetPendingStudentRequestsAsync(int parentId);
        Task<List<OnlineParentDTO>> OnlineParentGetPendingRegistrationsAsync();
        Task<List<ParentStudentDTO>> OnlineParentGetPendingStudentRequestsForAdminAsync();

        /// <summary>
        /// Approve and reject act on a whole registration by parentId, while the student variants
        /// below act on one link by parentStudentId.
        /// </summary>
        Task<bool> OnlineParentApproveAsync(int parentId);
        Task<bool> OnlineParentRejectAsync(int parentId);
        Task<bool> OnlineParentRequestStudentAsync(int parentId, OnlineParentStudentRequestDTO dto);
        Task<bool> OnlineParentApproveStudentAsync(int parentStudentId);
        Task<bool> OnlineParentRejectStudentAsync(int parentStudentId);
        Task<bool> OnlineParentRevokeStudentAsync(int parentStudentId);
        /// <summary>
        /// Cancelling takes both parentId and parentStudentId, unlike reject and revoke, which take
        /// only the link id.
        /// </summary>
        Task<bool> OnlineParentCancelStudentRequestAsync(int parentId, int parentStudentId);

        Task<bool> OnlineParentChangePasswordAsync(int parentId, string passwordHash);

        Task<int> OnlineParentExpirePendingAsync();

        /// <summary>
        /// phoneNumber and username are both nullable, so a caller can supply either one.
        /// </summary>
        Task<OnlineParentRegistrationStatusDTO?> OnlineParentGetRegistrationStatusAsync(string? phoneNumber, string? username);

        /// <summary>
        /// Returns null or an authorization DTO for one parent and student number, optionally
        /// narrowed by academic year and term.
        /// </summary>
        Task<ParentStudentAuthorizationDTO?> OnlineParentResolveStudentAsync(int parentId, string studentNumber, string? academicYear = null, string? term = null);
    }
}
