/*
 * Declares the user account contract: list users with an optional filter, look up one user by id,
 * username or email, and create, update, delete, approve and log in. Every result is wrapped in
 * ApiResponseDTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Users;

namespace LanvoVik.Services.Admin;

public interface IUserService
{
    /// <summary>
    /// The filter is nullable, so the list can be requested with no filter at all.
    /// </summary>
    Task<ApiResponseDTO<List<UserDTO>>> GetUsersAsync(UserFilterDTO? filter);
    Task<ApiResponseDTO<UserDTO>> GetUserByIdAsync(int id);
    Task<ApiResponseDTO<UserDTO>> GetUserByUsernameAsync(string username);
    Task<ApiResponseDTO<UserDTO>> GetUserByEmailAsync(string email);
    Task<ApiResponseDTO<bool>> CreateUserAsync(CreateUserDTO dto);

    Task<ApiResponseDTO<bool>> UpdateUserAsync(UpdateUserDTO dto);

    Task<ApiResponseDTO<bool>> DeleteUserAsync(int id);
    Task<ApiResponseDTO<bool>> ApproveUserAsync(ApproveUserDTO dto);
    Task<ApiResponseDTO<LoginResponseDTO>> LoginAsync(string username, string password);

    /// <summary>
    /// Keyed by numeric user id, whereas LoginAsync takes a username and password.
    /// </summary>
    Task<ApiResponseDTO<bool>> UpdateLastLoginAsync(int userId);
}
