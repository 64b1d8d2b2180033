/*
 * Wraps each call to an injected user repository in an ApiResponseDTO, turning results into Ok or
 * Error responses and catching any exception into an Error that carries the exception message.
 * Lookups turn a null user into "User not found", and writes turn a false result into an Error.
 * Registration checks the username and then the email for duplicates before inserting. Login
 * rejects accounts whose status is neither "Active" nor "Approved". The only state is the
 * repository reference set once in the constructor.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Users;
using LanvoVik.Repositories.Admin;

namespace LanvoVik.Services.Admin
{
    public class UserService : IUserService
    {
        /// <summary>
        /// The repository does all data access; this class adds only response shaping and the
        /// registration and login rules.
        /// </summary>
        private readonly IUserRepository _repository;

        public UserService(IUserRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The filter passes through unchanged, and an empty list still counts as success because
        /// only an exception produces an Error.
        /// </summary>
        public async Task<ApiResponseDTO<List<UserDTO>>> GetUsersAsync(UserFilterDTO filter)
        {
            try
            {
                var users = await _repository.GetUsersAsync(filter);
                return ApiResponseDTO<List<UserDTO>>.Ok(users, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<UserDTO>>.Error($"Error retrieving users: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<UserDTO>> GetUserByIdAsync(int id)
        {
            try
            {
                var user = await _repository.GetUserByIdAsync(id);
                // A null result becomes a not-found Error rather than an Ok with null data; the
                // username and email lookups below follow the same pattern.
                if (user == null)
                {
                    return ApiResponseDTO<UserDTO>.Error("User not found");
                }
                return ApiResponseDTO<UserDTO>.Ok(user, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<UserDTO>.Error($"Error retrieving user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<UserDTO>> GetUserByUsernameAsync(string username)
        {
            try
            {
                var user = await _repository.GetUserByUsernameAsync(username);
                if (user == null)
                {
                    return ApiResponseDTO<UserDTO>.Error("User not found");
                }
                return ApiResponseDTO<UserDTO>.Ok(user, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<UserDTO>.Error($"Error retrieving user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<UserDTO>> GetUserByEmailAsync(string email)
        {
            try
            {
                var user = await _repository.GetUserByEmailAsync(email);
                if (user == null)
                {
                    return ApiResponseDTO<UserDTO>.Error("User not found");
                }
                return ApiResponseDTO<UserDTO>.Ok(user, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<UserDTO>.Error($"Error retrieving user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> CreateUserAsync(CreateUserDTO dto)
        {
            try
            {
                // Check if username already exists
                var existingUser = await _repository.GetUserByUsernameAsync(dto.Username);
                // The username check is unconditional, unlike the email check below, so a null or
                // blank username still goes to the repository lookup.
                if (existingUser != null)
                {
                    return ApiResponseDTO<bool>.Error("Username already exists. Please choose a different username.");
                }

                // Check if email already exists
                if (!string.IsNullOrWhiteSpace(dto.Email))
                {
                    var existingEmail = await _repository.GetUserByEmailAsync(dto.Email);
                    if (existingEmail != null)
                    {
                        return ApiResponseDTO<bool>.Error("Email already registered. Please use a different email.");
                    }
                }

                // The insert runs as a separate call after the lookups, so the catch block below
                // also handles duplicates that the repository reports by exception.
                var result = await _repository.CreateUserAsync(dto);
                if (result)
                {
                    // The success message tells the user to await approval, and LoginAsync refuses
                    // any status other than Active or Approved.
                    return ApiResponseDTO<bool>.Ok(true, "User registered successfully. Awaiting approval.");
                }
                return ApiResponseDTO<bool>.Error("Failed to create user. Please try again.");
            }
            catch (Exception ex)
            {
                // These branches depend on the exact phrases in the exception message; any other
                // wording falls through to the generic "Registration failed" response with the raw
                // message appended.
                if (ex.Message.Contains("Username already exists"))
                {
                    return ApiResponseDTO<bool>.Error("Username already exists. Please choose a different username.");
                }
                else if (ex.Message.Contains("Email already registered"))
                {
                    return ApiResponseDTO<bool>.Error("Email already registered. Please use a different email.");
                }
                return ApiResponseDTO<bool>.Error($"Registration failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateUserAsync(UpdateUserDTO dto)
        {
            try
            {
                var result = await _repository.UpdateUserAsync(dto);
                // The repository returns only a boolean, so false is reported as either a missing
                // user or a failed update without telling which.
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "User updated successfully");
                }
                return ApiResponseDTO<bool>.Error("User not found or update failed");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to update user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteUserAsync(int id)
        {
            try
            {
                var result = await _repository.DeleteUserAsync(id);
                // A false result is reported only as not found, with no separate message for other
                // failures.
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "User deleted successfully");
                }
                return ApiResponseDTO<bool>.Error("User not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to delete user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> ApproveUserAsync(ApproveUserDTO dto)
        {
            try
            {
                // As with delete, false is read as a missing user.
                var result = await _repository.ApproveUserAsync(dto);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "User approved successfully");
                }
                return ApiResponseDTO<bool>.Error("User not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to approve user: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<LoginResponseDTO>> LoginAsync(string username, string password)
        {
            try
            {
                var result = await _repository.LoginAsync(username, password);
                // Null covers both an unknown username and a wrong password, so the caller gets
                // one message for either case.
                if (result == null)
                {
                    return ApiResponseDTO<LoginResponseDTO>.Error("Invalid username or password");
                }

                // The comparison is exact and case-sensitive: a status of "Pending" yields
                // "Account is Pending. Please contact administrator.", and a lower-case "active"
                // would also be rejected.
                if (result.Status != "Active" && result.Status != "Approved")
                {
                    return ApiResponseDTO<LoginResponseDTO>.Error($"Account is {result.Status}. Please contact administrator.");
                }

                return ApiResponseDTO<LoginResponseDTO>.Ok(result, "Login successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<LoginResponseDTO>.Error($"Login failed: {ex.Message}");
            }
        }

        /// <summary>
        /// LoginAsync does not call this method, so a caller must invoke it separately to record
        /// the login.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> UpdateLastLoginAsync(int userId)
        {
            try
            {
                var result = await _repository.UpdateLastLoginAsync(userId);
                return result 
                    ? ApiResponseDTO<bool>.Ok(true, "Operation successful") 
                    : ApiResponseDTO<bool>.Error("Failed to update last login");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating last login: {ex.Message}");
            }
        }
    }
}
