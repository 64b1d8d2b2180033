/*
 * Turns calls on a parent repository into ApiResponseDTO results, so most callers get a success or
 * error object rather than an exception. Most methods follow one shape: reject bad input early
 * with a fixed message, await one repository method, map what it returns (a record, a positive id,
 * a true flag or a list) to Ok, and catch any exception into an Error carrying the exception's
 * message. The online parent methods add BCrypt work: registration and password change hash the
 * plain password before it reaches the repository, while login and password change verify a
 * supplied password against the stored hash. The injected repository is the only state;
 * OnlineParentGetRegistrationStatusAsync alone returns its result unwrapped and has no catch.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Parents;
using LanvoVik.Repositories.Parents;

namespace LanvoVik.Services.Parents
{
    /// <summary>
    /// Keeps nothing between calls except the repository reference, so each method's result depends
    /// only on its arguments and on what the repository returns.
    /// </summary>
    public class ParentService : IParentService
    {
        /// <summary>
        /// Set once in the constructor and read by every method; all data access goes through it,
        /// including the lookup and storage of password hashes.
        /// </summary>
        private readonly IParentRepository _repository;

        /// <summary>
        /// The repository is stored as given, with no null check. A null argument therefore only
        /// shows up when a method first uses it: most methods catch the NullReferenceException and
        /// return it as an error, while the registration status lookup lets it reach its caller.
        /// </summary>
        public ParentService(IParentRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The search term goes to the repository untouched, whether null, blank or padded, so any
        /// filtering rule is applied there. A successful call is Ok even when the list comes back
        /// empty.
        /// </summary>
        public async Task<ApiResponseDTO<List<ParentDTO>>> GetParentsAsync(string? searchTerm = null)
        {
            try
            {
                var data = await _repository.GetParentsAsync(searchTerm);
                return ApiResponseDTO<List<ParentDTO>>.Ok(data, "Operation successful");
            }
            catch (Exception ex)
            {
                // Any exception from the repository stops here and becomes an Error result, so
                // this method does not throw for repository failures.
                return ApiResponseDTO<List<ParentDTO>>.Error($"Error retrieving parents: {ex.Message}");
            }
        }

        /// <summary>
        /// A missing parent and a thrown exception both come back as Error, and only the message
        /// tells them apart. A null record gives "Parent not found", while an exception gives the
        /// "Error retrieving parent:" text followed by its message.
        /// </summary>
        public async Task<ApiResponseDTO<ParentDTO?>> GetParentByIdAsync(int parentId)
        {
            try
            {
                var data = await _repository.GetParentByIdAsync(parentId);

                if (data == null)
                    return ApiResponseDTO<ParentDTO?>.Error("Parent not found");

                return ApiResponseDTO<ParentDTO?>.Ok(data, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<ParentDTO?>.Error($"Error retrieving parent: {ex.Message}");
            }
        }

        /// <summary>
        /// The student number goes to the repository as received, with no blank check, and an empty
        /// result list still yields Ok.
        /// </summary>
        public async Task<ApiResponseDTO<List<ParentStudentDTO>>> GetStudentParentsAsync(string studentNumber)
        {
            try
            {
                var data = await _repository.GetStudentParentsAsync(studentNumber);
                return ApiResponseDTO<List<ParentStudentDTO>>.Ok(data, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<ParentStudentDTO>>.Error($"Error retrieving student parents: {ex.Message}");
            }
        }

        /// <summary>
        /// Looks up the links from the parent side: one parent id in, that parent's student links
        /// out. No range check is made on parentId, so 0 or negative ids reach the repository, and
        /// any list it returns is wrapped as Ok.
        /// </summary>
        public async Task<ApiResponseDTO<List<ParentStudentDTO>>> GetParentStudentsAsync(int parentId)
        {
            try
            {
                var data = await _repository.GetParentStudentsAsync(parentId);
                return ApiResponseDTO<List<ParentStudentDTO>>.Ok(data, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<ParentStudentDTO>>.Error($"Error retrieving parent students: {ex.Message}");
            }
        }

        /// <summary>
        /// The name is checked before the student number, so a dto missing both reports only the
        /// name error. A null dto throws on the first property read, and the catch returns that as
        /// an error.
        /// </summary>
        public async Task<ApiResponseDTO<int>> CreateParentAsync(CreateParentDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.ParentName))
                    return ApiResponseDTO<int>.Error("Parent name is required.");

                if (string.IsNullOrWhiteSpace(dto.StudentNumber))
                    return ApiResponseDTO<int>.Error("Student number is required.");

                // The repository returns the new parent id, and any value of 0 or below counts as
                // failure. For example, a return of 0 gives "Failed to create parent." while a
                // return of 17 gives Ok with 17 as the data.
                var parentId = await _repository.CreateParentAsync(dto);

                if (parentId > 0)
                    return ApiResponseDTO<int>.Ok(parentId, "Parent created successfully.");

                return ApiResponseDTO<int>.Error("Failed to create parent.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Failed to create parent: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> AddExistingParentToStudentAsync(
            int parentId,
            AddExistingParentDTO dto)
        {
            try
            {
                // The id check runs before the dto check, so parentId 0 with a blank student
                // number reports only "Invalid parent ID."
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                if (string.IsNullOrWhiteSpace(dto.StudentNumber))
                    return ApiResponseDTO<bool>.Error("Student number is required.");

                // A false return covers every kind of refusal on the repository side alike, so the
                // caller gets one generic failure message whatever the cause.
                var result = await _repository.AddExistingParentToStudentAsync(parentId, dto);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent linked to student successfully.");

                return ApiResponseDTO<bool>.Error("Failed to link parent to student.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to link parent to student: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateParentAsync(UpdateParentDTO dto)
        {
            try
            {
                // The id comes from inside the dto rather than from a separate argument. Ids of 0
                // or less and blank names are rejected before the repository is called.
                if (dto.ParentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                if (string.IsNullOrWhiteSpace(dto.ParentName))
                    return ApiResponseDTO<bool>.Error("Parent name is required.");

                var result = await _repository.UpdateParentAsync(dto);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent updated successfully.");

                // The repository's bool does not say which case happened, so false is reported as
                // either "not found" or "update failed".
                return ApiResponseDTO<bool>.Error("Parent not found or update failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to update parent: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateParentStudentAsync(
            int parentStudentId,
            UpdateParentStudentDTO dto)
        {
            try
            {
                // Only the link id is validated; the dto's fields are handed to the repository
                // unchecked. This id names a parent-student link row, not a parent.
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student link ID.");

                var result = await _repository.UpdateParentStudentAsync(parentStudentId, dto);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent-student relationship updated successfully.");

                return ApiResponseDTO<bool>.Error("Parent-student relationship not found or update failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to update parent-student relationship: {ex.Message}");
            }
        }

        /// <summary>
        /// Takes the same kind of link id as RestoreParentStudentAsync and SetPrimaryParentAsync,
        /// with the same validation. A false return is reported as the link not being found.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> RemoveParentFromStudentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student link ID.");

                var result = await _repository.RemoveParentFromStudentAsync(parentStudentId);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent removed from student successfully.");

                return ApiResponseDTO<bool>.Error("Parent-student relationship not found.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to remove parent from student: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> RestoreParentStudentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student link ID.");

                var result = await _repository.RestoreParentStudentAsync(parentStudentId);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent-student relationship restored successfully.");

                return ApiResponseDTO<bool>.Error("Parent-student relationship not found.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to restore parent-student relationship: {ex.Message}");
            }
        }

        /// <summary>
        /// Receives only a link id, with no separate student or parent id, so the repository has to
        /// work out both from the link itself. False gives a generic refusal message.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> SetPrimaryParentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student link ID.");

                var result = await _repository.SetPrimaryParentAsync(parentStudentId);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Primary parent updated successfully.");

                return ApiResponseDTO<bool>.Error("Unable to set primary parent.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to set primary parent: {ex.Message}");
            }
        }

        /// <summary>
        /// Deactivation and RestoreParentAsync share the same validation, and both report a false
        /// repository result as "Parent not found."
        /// </summary>
        public async Task<ApiResponseDTO<bool>> DeactivateParentAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                var result = await _repository.DeactivateParentAsync(parentId);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent deactivated successfully.");

                return ApiResponseDTO<bool>.Error("Parent not found.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to deactivate parent: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> RestoreParentAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                var result = await _repository.RestoreParentAsync(parentId);

                if (result)
                    return ApiResponseDTO<bool>.Ok(true, "Parent restored successfully.");

                return ApiResponseDTO<bool>.Error("Parent not found.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Failed to restore parent: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks run in a fixed order: name, phone, username, password presence, password length,
        /// then student name. The first failure is the only message returned, and nothing reaches
        /// the repository until all of them pass.
        /// </summary>
        public async Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentRegisterAsync(OnlineParentRegisterDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.ParentName))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Parent name is required.");

                if (string.IsNullOrWhiteSpace(dto.PhoneNumber))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Phone number is required.");

                if (string.IsNullOrWhiteSpace(dto.Username))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Username is required.");

                if (string.IsNullOrWhiteSpace(dto.Password))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Password is required.");

                // Length counts UTF-16 characters and the password is not trimmed. So "abc12" (5)
                // fails, while " abc12" (6, with its leading space) passes; passwords made only of
                // whitespace were already stopped by the check above.
                if (dto.Password.Length < 6)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Password must be at least 6 characters.");

                if (string.IsNullOrWhiteSpace(dto.RegistrationStudentName))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Student name is required.");

                // BCrypt makes a random salt and embeds it in the returned hash string. Only the
                // hash is passed on, never the plain password, and hashing the same password twice
                // gives different strings.
                var passwordHash = BCrypt.Net.BCrypt.HashPassword(dto.Password);

                var parentId = await _repository.OnlineParentRegisterAsync(dto, passwordHash);

                // A result of 0 or below means the repository did not create the registration.
                if (parentId <= 0)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Parent registration failed.");

                // The response is built from the request rather than reloaded. ParentNumber is
                // left empty and Status is set to PENDING here, whatever the stored row holds, and
                // neither the password nor its hash is copied into it.
                var response = new OnlineParentDTO
                {
                    ParentId = parentId,
                    ParentNumber = string.Empty,
                    ParentName = dto.ParentName,
                    PhoneNumber = dto.PhoneNumber,
                    AlternativePhone = dto.AlternativePhone,
                    Email = dto.Email,
                    Address = dto.Address,
                    NationalId = dto.NationalId,
                    Occupation = dto.Occupation,
                    Username = dto.Username,
                    Status = "PENDING"
                };

                return ApiResponseDTO<OnlineParentDTO>.Ok(
                    response,
                    "Parent registration submitted successfully. Awaiting school approval.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<OnlineParentDTO>.Error($"Parent registration failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentLoginAsync(OnlineParentLoginDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.PhoneNumber))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Phone number is required.");

                if (string.IsNullOrWhiteSpace(dto.Username))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Username is required.");

                if (string.IsNullOrWhiteSpace(dto.Password))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Password is required.");

                // Phone number and username are trimmed before the lookup, so " user1 " is
                // searched as "user1". The password is never trimmed, so any surrounding spaces
                // are part of what gets verified.
                var authParent = await _repository.OnlineParentLoginAsync(
                    dto.PhoneNumber.Trim(),
                    dto.Username.Trim());

                // The lookup uses phone and username together. If either one does not match, the
                // result is null and this error is returned before any password work is done.
                if (authParent == null)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Invalid username or phone number.");

                // Status is compared case-insensitively, so "active" or "Active" pass. "PENDING"
                // or any other value stops the login before the password is checked.
                if (!string.Equals(authParent.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase))
                    return ApiResponseDTO<OnlineParentDTO>.Error("This parent account is not authorized to log in.");

                // A blank stored hash is reported separately, because there is nothing to verify
                // the password against.
                if (string.IsNullOrWhiteSpace(authParent.PasswordHash))
                    return ApiResponseDTO<OnlineParentDTO>.Error("Parent authentication credentials are not configured.");

                bool passwordValid;

                // BCrypt.Verify throws when the stored value is not a well-formed BCrypt hash.
                // Catching it here turns that into an ordinary wrong-password result instead of
                // the outer catch's login-failed message.
                try
                {
                    passwordValid = BCrypt.Net.BCrypt.Verify(dto.Password, authParent.PasswordHash);
                }
                catch
                {
                    passwordValid = false;
                }

                if (!passwordValid)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Invalid username, phone number or password.");

                // The response copies the stored record, including its real status and dates, but
                // the password hash is not among the fields carried over.
                var response = new OnlineParentDTO
                {
                    ParentId = authParent.ParentId,
                    ParentNumber = authParent.ParentNumber,
                    ParentName = authParent.ParentName,
                    PhoneNumber = authParent.PhoneNumber,
                    AlternativePhone = authParent.AlternativePhone,
                    Email = authParent.Email,
                    Address = authParent.Address,
                    NationalId = authParent.NationalId,
                    Occupation = authParent.Occupation,
                    Username = authParent.Username,
                    Status = authParent.Status,
                    CreatedDate = authParent.CreatedDate,
                    ModifiedDate = authParent.ModifiedDate
                };

                return ApiResponseDTO<OnlineParentDTO>.Ok(response, "Login successful.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<OnlineParentDTO>.Error($"Parent login failed: {ex.Message}");
            }
        }
        
        public async Task<ApiResponseDTO<OnlineParentDTO>> OnlineParentGetProfileAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Invalid parent ID.");

                // The repository's profile object is returned as is rather than rebuilt, so
                // whatever fields it fills are exactly what the caller sees.
                var profile = await _repository.OnlineParentGetProfileAsync(parentId);

                if (profile == null)
                    return ApiResponseDTO<OnlineParentDTO>.Error("Parent not found.");

                return ApiResponseDTO<OnlineParentDTO>.Ok(
                    profile,
                    "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<OnlineParentDTO>.Error(
                    $"Failed to retrieve parent profile: {ex.Message}");
            }
        }

        /// <summary>
        /// An empty list is still Ok. Only a non-positive id or an exception gives an Error.
        /// </summary>
        public async Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetStudentsAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<List<ParentStudentDTO>>.Error("Invalid parent ID.");

                var data = await _repository.OnlineParentGetStudentsAsync(parentId);

                return ApiResponseDTO<List<ParentStudentDTO>>.Ok(
                    data,
                    "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<ParentStudentDTO>>.Error(
                    $"Failed to retrieve authorized students: {ex.Message}");
            }
        }
        
        public async Task<ApiResponseDTO<ParentDashboardDTO>> OnlineParentGetDashboardAsync(
            int parentId,
            string? academicYear = null,
            string? term = null)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<ParentDashboardDTO>.Error("Invalid parent ID.");

                // Academic year and term are optional filters, passed through as received, null
                // included.
                var dashboard = await _repository.OnlineParentGetDashboardAsync(
                    parentId,
                    academicYear,
                    term);

                // A null Parent on the returned dashboard is taken to mean the parent account does
                // not exist, and is reported as an error instead of an empty dashboard.
                if (dashboard.Parent == null)
                    return ApiResponseDTO<ParentDashboardDTO>.Error("Parent account was not found.");

                return ApiResponseDTO<ParentDashboardDTO>.Ok(
                    dashboard,
                    "Parent dashboard loaded successfully.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<ParentDashboardDTO>.Error(
                    $"Failed to load parent dashboard: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Lists one parent's own pending student requests. The admin variant further down takes no
        /// id at all.
        /// </summary>
        public async Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetPendingStudentRequestsAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<List<ParentStudentDTO>>.Error("Invalid parent ID.");

                var data = await _repository.OnlineParentGetPendingStudentRequestsAsync(parentId);

                return ApiResponseDTO<List<ParentStudentDTO>>.Ok(
                    data,
                    "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<ParentStudentDTO>>.Error(
                    $"Failed to retrieve pending student requests: {ex.Message}");
            }
        }

        /// <summary>
        /// Takes no arguments and does no validation. Success wraps whatever list comes back,
        /// including an empty one.
        /// </summary>
        public async Task<ApiResponseDTO<List<OnlineParentDTO>>> OnlineParentGetPendingRegistrationsAsync()
        {
            try
            {
                var data = await _repository.OnlineParentGetPendingRegistrationsAsync();

                return ApiResponseDTO<List<OnlineParentDTO>>.Ok(
                    data,
                    "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<OnlineParentDTO>>.Error(
                    $"Failed to retrieve pending parent registrations: {ex.Message}");
            }
        }
        
        public async Task<ApiResponseDTO<List<ParentStudentDTO>>> OnlineParentGetPendingStudentRequestsForAdminAsync()
        {
            try
            {
                // Unlike the per-parent variant, no parent id is passed, so there is no input
                // check and only an exception can give an Error.
                var data = await _repository.OnlineParentGetPendingStudentRequestsForAdminAsync();

                return ApiResponseDTO<List<ParentStudentDTO>>.Ok(
                    data,
                    "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<ParentStudentDTO>>.Error(
                    $"Failed to retrieve pending student requests: {ex.Message}");
            }
        }

        /// <summary>
        /// Approve and reject both take the parent id and map the repository's bool straight to Ok
        /// or Error with a ternary. The caller cannot tell a missing parent from a refused change.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> OnlineParentApproveAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                var result = await _repository.OnlineParentApproveAsync(parentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Parent approved successfully.")
                    : ApiResponseDTO<bool>.Error("Parent approval failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Parent approval failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> OnlineParentRejectAsync(int parentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                var result = await _repository.OnlineParentRejectAsync(parentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Parent rejected successfully.")
                    : ApiResponseDTO<bool>.Error("Parent rejection failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Parent rejection failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Only the parent id and the student number are checked; any other fields of the request
        /// go to the repository unchecked.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> OnlineParentRequestStudentAsync(
            int parentId,
            OnlineParentStudentRequestDTO dto)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                if (string.IsNullOrWhiteSpace(dto.StudentNumber))
                    return ApiResponseDTO<bool>.Error("Student number is required.");

                var result = await _repository.OnlineParentRequestStudentAsync(parentId, dto);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Student access request submitted successfully.")
                    : ApiResponseDTO<bool>.Error("Student access request failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Student access request failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Approval, rejection and revocation of student access all key on the parent-student
        /// request id rather than the parent id, and all share the same validation and bool
        /// mapping.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> OnlineParentApproveStudentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student request ID.");

                var result = await _repository.OnlineParentApproveStudentAsync(parentStudentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Student access approved successfully.")
                    : ApiResponseDTO<bool>.Error("Student access approval failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Student access approval failed: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> OnlineParentRejectStudentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student request ID.");

                var result = await _repository.OnlineParentRejectStudentAsync(parentStudentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Student access rejected successfully.")
                    : ApiResponseDTO<bool>.Error("Student access rejection failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Student access rejection failed: {ex.Message}");
            }
        }
        
        public async Task<ApiResponseDTO<bool>> OnlineParentRevokeStudentAsync(int parentStudentId)
        {
            try
            {
                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student request ID.");

                var result = await _repository.OnlineParentRevokeStudentAsync(parentStudentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Student authorization revoked successfully.")
                    : ApiResponseDTO<bool>.Error("Student authorization could not be revoked.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Student authorization revocation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike the approve, reject and revoke actions, this passes the parent id to the
        /// repository along with the request id. The parent id is checked first, so parentId 0 with
        /// parentStudentId 5 reports "Invalid parent ID."
        /// </summary>
        public async Task<ApiResponseDTO<bool>> OnlineParentCancelStudentRequestAsync(
            int parentId,
            int parentStudentId)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                if (parentStudentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent-student request ID.");

                var result = await _repository.OnlineParentCancelStudentRequestAsync(
                    parentId,
                    parentStudentId);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Student request cancelled successfully.")
                    : ApiResponseDTO<bool>.Error("Student request could not be cancelled.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Student request cancellation failed: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Steps run in a strict order: validate input, load the profile, fetch the stored hash
        /// through the login lookup, verify the current password, then hash and store the new one.
        /// A failure at any step returns before the new hash is written.
        /// </summary>
        public async Task<ApiResponseDTO<bool>> OnlineParentChangePasswordAsync(
            int parentId,
            OnlineParentPasswordChangeDTO dto)
        {
            try
            {
                if (parentId <= 0)
                    return ApiResponseDTO<bool>.Error("Invalid parent ID.");

                if (string.IsNullOrWhiteSpace(dto.CurrentPassword))
                    return ApiResponseDTO<bool>.Error("Current password is required.");

                if (string.IsNullOrWhiteSpace(dto.NewPassword))
                    return ApiResponseDTO<bool>.Error("New password is required.");

                // The new password has the same 6-character minimum as registration, counted
                // without trimming.
                if (dto.NewPassword.Length < 6)
                    return ApiResponseDTO<bool>.Error("New password must be at least 6 characters.");

                // Get the parent to verify current password
                var parent = await _repository.OnlineParentGetProfileAsync(parentId);
                // The profile's phone number and username are required because
                // OnlineParentLoginAsync, the only lookup here that returns the stored hash, is
                // keyed on those two values.
                if (parent == null || string.IsNullOrWhiteSpace(parent.PhoneNumber) || string.IsNullOrWhiteSpace(parent.Username))
                    return ApiResponseDTO<bool>.Error("Parent account could not be verified.");

                // Verify current password
                var authParent = await _repository.OnlineParentLoginAsync(parent.PhoneNumber, parent.Username);
                // The phone number and username are passed exactly as read from the profile,
                // without the trimming that login applies.
                if (authParent == null || string.IsNullOrWhiteSpace(authParent.PasswordHash))
                    return ApiResponseDTO<bool>.Error("Parent authentication credentials could not be verified.");

                bool passwordValid;
                // As in login, a malformed stored hash makes Verify throw. That is folded into
                // "Current password is incorrect." rather than the outer failure message.
                try
                {
                    passwordValid = BCrypt.Net.BCrypt.Verify(dto.CurrentPassword, authParent.PasswordHash);
                }
                catch
                {
                    passwordValid = false;
                }

                if (!passwordValid)
                    return ApiResponseDTO<bool>.Error("Current password is incorrect.");

                // Hash new password and update
                var newPasswordHash = BCrypt.Net.BCrypt.HashPassword(dto.NewPassword);
                // The new hash carries its own fresh salt. A false result means the repository did
                // not store it.
                var result = await _repository.OnlineParentChangePasswordAsync(parentId, newPasswordHash);

                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Password changed successfully.")
                    : ApiResponseDTO<bool>.Error("Password change failed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Password change failed: {ex.Message}");
            }
        }
        
        public async Task<ApiResponseDTO<int>> OnlineParentExpirePendingAsync()
        {
            try
            {
                // The repository returns how many pending registrations it removed. That count
                // becomes both the data and part of the message, so 3 gives "3 expired pending
                // parent registration(s) removed.", and 0 is still Ok.
                var expired = await _repository.OnlineParentExpirePendingAsync();

                return ApiResponseDTO<int>.Ok(expired, $"{expired} expired pending parent registration(s) removed.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Failed to expire pending parent registrations: {ex.Message}");
            }
        }

        public async Task<OnlineParentRegistrationStatusDTO> OnlineParentGetRegistrationStatusAsync(
            string phoneNumber,
            string username)
        {
            // This method has no try/catch and no ApiResponseDTO wrapper, so repository exceptions
            // reach the caller and the status object is returned exactly as received, null
            // included. Phone number and username are neither trimmed nor validated.
            var status = await _repository.OnlineParentGetRegistrationStatusAsync(phoneNumber, username);
            return status;
        }

        public async Task<ApiResponseDTO<ParentStudentAuthorizationDTO>> OnlineParentResolveStudentAsync(
            int parentId,
            string studentNumber,
            string? academicYear = null,
            string? term = null)
        {
            try
            {
                // The id and the student number are checked before the repository is asked for an
                // authorization record.
                if (parentId <= 0)
                    return ApiResponseDTO<ParentStudentAuthorizationDTO>.Error("Invalid parent ID.");

                if (string.IsNullOrWhiteSpace(studentNumber))
                    return ApiResponseDTO<ParentStudentAuthorizationDTO>.Error("Student number is required.");

                var response = await _repository.OnlineParentResolveStudentAsync(
                    parentId,
                    studentNumber,
                    academicYear,
                    term);

                // A null record is reported as the parent lacking access to that student. The same
                // message therefore covers both an unknown student and a student not linked to
                // this parent.
                if (response == null)
                    return ApiResponseDTO<ParentStudentAuthorizationDTO>.Error("You are not authorized to access this student.");

                return ApiResponseDTO<ParentStudentAuthorizationDTO>.Ok(
                    response,
                    "Student authorization verified.");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<ParentStudentAuthorizationDTO>.Error(
                    $"Failed to verify student authorization: {ex.Message}");
            }
        }
    }
}
