/*
 * Each public method wraps its work in a try block and turns any exception into an Error response
 * carrying the exception text, so callers only ever inspect the returned ApiResponseDTO. Login
 * loads the stored hash through the repository, checks the password with PasswordMatches and, on
 * success, asks JwtTokenService for a token. Provisioning and password change hash the new
 * password here and hand only that hash to the repository. Password change first re-verifies the
 * current password against the stored hash, the same way login does.
 */
using Microsoft.Data.SqlClient;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Students;
using LanvoVik.Repositories.Students;

namespace LanvoVik.Services.Students
{
    /// <summary>
    /// Student portal accounts: passwords are stored only as BCrypt hashes, and a successful login
    /// returns a bearer token whose name is the student number and whose role is Student.
    /// Failures come back inside the response, not as exceptions.
    /// </summary>
    public class StudentPortalService : IStudentPortalService
    {
        private const string StudentRole = "Student";
        /// <summary>
        /// Applies to provisioning and to the new password in a change, never to login, so an
        /// existing shorter password still logs in; "abc12" (5 characters) is refused here,
        /// "abc123" is accepted.
        /// </summary>
        private const int MinimumPasswordLength = 6;
        /// <summary>
        /// The error number the provisioning SQL throws when no active student has the number.
        /// </summary>
        private const int StudentNotFoundError = 50001;

        private readonly IStudentPortalRepository _repository;
        /// <summary>
        /// CreateToken throws when Jwt:Key is missing; inside LoginAsync that surfaces as a "Login
        /// failed: ..." error response rather than an exception.
        /// </summary>
        private readonly JwtTokenService _tokenService;

        public StudentPortalService(IStudentPortalRepository repository, JwtTokenService tokenService)
        {
            _repository = repository;
            _tokenService = tokenService;
        }

        public async Task<ApiResponseDTO<StudentPortalLoginResponse>> LoginAsync(StudentPortalLoginRequest request, CancellationToken ct = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request.StudentNumber) || string.IsNullOrWhiteSpace(request.Password))
                    return ApiResponseDTO<StudentPortalLoginResponse>.Error("Student number and password are required.");

                // Only the number is trimmed; the password is compared exactly as sent,
                // surrounding spaces included.
                var studentNumber = request.StudentNumber.Trim();
                var login = await _repository.GetLoginAsync(studentNumber, ct);
                // An unknown number and a wrong password get the same message, so the response
                // does not say which one was wrong.
                if (login == null || !PasswordMatches(request.Password, login.Value.PasswordHash))
                    return ApiResponseDTO<StudentPortalLoginResponse>.Error("Invalid student number or password.");

                var profile = login.Value.Profile;
                // The token name prefers the stored profile's number and falls back to the trimmed
                // request value when no profile came back, so " S100 " in the request yields the
                // name "S100".
                var (token, expiresAt) = _tokenService.CreateToken(profile?.StudentNumber ?? studentNumber, StudentRole);

                return ApiResponseDTO<StudentPortalLoginResponse>.Ok(new StudentPortalLoginResponse
                {
                    Token = token,
                    ExpiresAt = expiresAt,
                    MustChangePassword = login.Value.MustChangePassword,
                    Profile = profile
                }, "Login successful.");
            }
            catch (Exception ex)
            {
                // The exception message goes back in the response text.
                return ApiResponseDTO<StudentPortalLoginResponse>.Error($"Login failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<StudentPortalProfileDto>> GetProfileAsync(string studentNumber, CancellationToken ct = default)
        {
            try
            {
                // The number is passed on as given, with no trimming or blank check here.
                var profile = await _repository.GetProfileAsync(studentNumber, ct);
                // A missing profile is reported as NotFound, not as an Error.
                return profile == null
                    ? ApiResponseDTO<StudentPortalProfileDto>.NotFound("Student profile not found.")
                    : ApiResponseDTO<StudentPortalProfileDto>.Ok(profile, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<StudentPortalProfileDto>.Error($"Error retrieving profile: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<object>> ProvisionAsync(StudentPortalProvisionRequest request, CancellationToken ct = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request.StudentNumber))
                    return ApiResponseDTO<object>.Error("Student number is required.");

                if (string.IsNullOrWhiteSpace(request.Password) || request.Password.Length < MinimumPasswordLength)
                    return ApiResponseDTO<object>.Error($"Password must be at least {MinimumPasswordLength} characters.");

                var studentNumber = request.StudentNumber.Trim();
                // Only the hash reaches the repository; the account must change this password at
                // its next login.
                await _repository.ProvisionAsync(studentNumber, BCrypt.Net.BCrypt.HashPassword(request.Password), ct);
                // The returned data is the trimmed student number.
                return ApiResponseDTO<object>.Ok(studentNumber, "Student portal account provisioned.");
            }
            catch (SqlException ex) when (ex.Number == StudentNotFoundError)
            {
                // This error is returned with the SQL message alone; every other failure gets the
                // "Provisioning failed:" prefix below.
                return ApiResponseDTO<object>.Error(ex.Message);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<object>.Error($"Provisioning failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<object>> ChangePasswordAsync(string studentNumber, StudentPortalChangePasswordRequest request, CancellationToken ct = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request.CurrentPassword))
                    return ApiResponseDTO<object>.Error("Current password is required.");

                if (string.IsNullOrWhiteSpace(request.NewPassword) || request.NewPassword.Length < MinimumPasswordLength)
                    return ApiResponseDTO<object>.Error($"New password must be at least {MinimumPasswordLength} characters.");

                // Both inputs are checked before any database call, so a bad request never reaches
                // the repository.
                var login = await _repository.GetLoginAsync(studentNumber, ct);
                if (login == null)
                    return ApiResponseDTO<object>.Error("Student account could not be verified.");

                if (!PasswordMatches(request.CurrentPassword, login.Value.PasswordHash))
                    return ApiResponseDTO<object>.Error("Current password is incorrect.");

                // HashPassword without a salt argument makes a fresh salt, so the stored hash
                // changes even if the same password is set again.
                await _repository.UpdatePasswordAsync(studentNumber, BCrypt.Net.BCrypt.HashPassword(request.NewPassword), ct);
                return ApiResponseDTO<object>.Ok(true, "Password changed successfully.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<object>.Error($"Password change failed: {ex.Message}");
            }
        }

        /// <summary>
        /// A missing hash, or one that is not a valid BCrypt string (Verify throws), counts as a
        /// wrong password.
        /// </summary>
        private static bool PasswordMatches(string password, string? passwordHash)
        {
            if (string.IsNullOrWhiteSpace(passwordHash))
                return false;

            try
            {
                // Verify reads the salt and cost out of the stored hash itself, so no separate
                // salt is needed.
                return BCrypt.Net.BCrypt.Verify(password, passwordHash);
            }
            catch
            {
                return false;
            }
        }
    }
}
