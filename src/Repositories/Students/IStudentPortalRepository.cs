/*
 * Declares student portal credential storage: reading a login record, reading a profile,
 * provisioning an account with a password hash, and updating the hash, all keyed by student
 * number.
 */
using LanvoVik.DTOs.Students;

namespace LanvoVik.Repositories.Students
{
    /// <summary>
    /// Persistence for the online student portal login/credential tables.
    /// </summary>
    public interface IStudentPortalRepository
    {
        /// <summary>
        /// The whole tuple is nullable, and its PasswordHash and Profile parts are nullable too, so
        /// callers must check both levels before using MustChangePassword.
        /// </summary>
        Task<(string? PasswordHash, bool MustChangePassword, StudentPortalProfileDto? Profile)?> GetLoginAsync(
            string studentNumber, CancellationToken ct = default);

        Task<StudentPortalProfileDto?> GetProfileAsync(string studentNumber, CancellationToken ct = default);

        Task ProvisionAsync(string studentNumber, string passwordHash, CancellationToken ct = default);

        Task UpdatePasswordAsync(string studentNumber, string passwordHash, CancellationToken ct = default);
    }
}
