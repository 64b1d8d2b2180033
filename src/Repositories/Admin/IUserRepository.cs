/*
 * The asynchronous contract for user accounts: lookup by id, username or email, filtered listing,
 * create, update, delete, approval, and login.
 */
using LanvoVik.DTOs.Users;

namespace LanvoVik.Repositories.Admin
{
    public interface IUserRepository
    {
        // User Operations
        Task<List<UserDTO>> GetUsersAsync(UserFilterDTO filter);
        Task<UserDTO> GetUserByIdAsync(int id);
        Task<UserDTO> GetUserByUsernameAsync(string username);
        Task<UserDTO> GetUserByEmailAsync(string email);
        Task<bool> CreateUserAsync(CreateUserDTO dto);
        Task<bool> UpdateUserAsync(UpdateUserDTO dto);
        Task<bool> DeleteUserAsync(int id);
        Task<bool> ApproveUserAsync(ApproveUserDTO dto);

        // Authentication Operations
        Task<LoginResponseDTO> LoginAsync(string username, string password);
        /// <summary>
        /// Recording the last login is a separate call keyed by user id, so a successful LoginAsync
        /// does not by itself imply this has been called.
        /// </summary>
        Task<bool> UpdateLastLoginAsync(int userId);
    }
}
