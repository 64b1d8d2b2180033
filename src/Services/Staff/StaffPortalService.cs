using LanvoVik.DTOs.Staff;
using LanvoVik.Repositories.Staff;

namespace LanvoVik.Services.Staff;

/// <summary>
/// Staff portal: a staff member proves who they are with staff number and telephone, signs up
/// with a username and password, waits for an administrator's approval, then logs in. Passwords
/// are stored as a BCrypt hash together with the BCrypt salt it was made with. Invalid input
/// throws ArgumentException; a refused signup throws InvalidOperationException.
/// </summary>
public class StaffPortalService : IStaffPortalService
{
    private const string PendingStatus = "PENDING";
    private const string ActiveStatus = "ACTIVE";
    private const string ExpiredStatus = "EXPIRED";
    private const int MinimumPasswordLength = 6;
    /// <summary>
    /// A signup not approved within this time expires.
    /// </summary>
    private static readonly TimeSpan SignupLifetime = TimeSpan.FromDays(7);

    private readonly IStaffPortalRepository _repository;

    public StaffPortalService(IStaffPortalRepository repository)
    {
        _repository = repository;
    }

    public async Task<StaffPortalVerifiedDto> VerifyStaffAsync(string staffNumber, string telephone, CancellationToken ct = default)
    {
        staffNumber = Required(staffNumber, "Staff number");
        telephone = Required(telephone, "Telephone");
        return await _repository.VerifyStaffAsync(staffNumber, telephone, ct)
            ?? throw new InvalidOperationException("No staff record matches that staff number and telephone.");
    }

    public async Task<StaffPortalSignupResultDto> SignupAsync(int staffId, string username, string password, CancellationToken ct = default)
    {
        if (staffId <= 0) throw new ArgumentException("Invalid staff id.");
        username = Required(username, "Username");
        if (string.IsNullOrWhiteSpace(password) || password.Length < MinimumPasswordLength)
            throw new ArgumentException($"Password must be at least {MinimumPasswordLength} characters.");

        // One lookup finds both an account already held by this staff member and a username taken
        // by someone else.
        var existing = await _repository.GetAccountByStaffOrUsernameAsync(staffId, username, ct);
        if (existing != null)
        {
            throw new InvalidOperationException(existing.StaffId == staffId
                ? "A portal account already exists for this staff member."
                : "That username is already taken.");
        }

        var salt = BCrypt.Net.BCrypt.GenerateSalt();
        var request = new StaffPortalSignupCreateDto
        {
            StaffId = staffId,
            Username = username,
            PasswordHash = BCrypt.Net.BCrypt.HashPassword(password, salt),
            PasswordSalt = salt,
            ExpiresAt = DateTime.UtcNow.Add(SignupLifetime)
        };
        var accountId = await _repository.CreateSignupAsync(request, ct);
        if (accountId <= 0) throw new InvalidOperationException("The signup could not be saved.");

        return new StaffPortalSignupResultDto
        {
            AccountId = accountId,
            StaffId = staffId,
            Username = username,
            Status = PendingStatus,
            ExpiresAt = request.ExpiresAt
        };
    }

    public async Task<StaffPortalLoginResultDto> LoginAsync(string username, string password, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            return Refused("Username and password are required.");

        var account = await _repository.GetLoginAccountAsync(username.Trim(), ct);
        // An unknown username and a wrong password get the same message.
        if (account == null || !PasswordMatches(password, account.PasswordHash))
            return Refused("Invalid username or password.");

        if (string.Equals(account.Status, PendingStatus, StringComparison.OrdinalIgnoreCase))
        {
            // A signup left unapproved past its expiry is marked expired, and a new signup is
            // needed.
            if (account.ExpiresAt < DateTime.UtcNow)
            {
                await _repository.UpdateLoginStateAsync(account.AccountId, ExpiredStatus, false, ct);
                return Refused("This signup has expired. Please sign up again.");
            }
            return Refused("This signup is awaiting approval.");
        }

        if (!string.Equals(account.Status, ActiveStatus, StringComparison.OrdinalIgnoreCase))
            return Refused($"This account is {account.Status}. Please contact the administrator.");

        // The status is left as it is; only the last-login time is recorded.
        await _repository.UpdateLoginStateAsync(account.AccountId, account.Status, true, ct);
        var session = await _repository.GetSessionAsync(account.StaffId, ct);
        if (session == null)
            return Refused("No staff session could be loaded for this account.");

        return new StaffPortalLoginResultDto { Success = true, Message = "Login successful.", Session = session };
    }

    public Task<List<StaffPortalPendingSignupDto>> GetPendingSignupsAsync(CancellationToken ct = default)
    {
        return _repository.GetPendingSignupsAsync(ct);
    }

    public Task SetSignupStatusAsync(int accountId, string status, string username, CancellationToken ct = default)
    {
        if (accountId <= 0) throw new ArgumentException("Invalid account id.");
        status = Required(status, "Status").ToUpperInvariant();
        return _repository.SetSignupStatusAsync(accountId, status, username, ct);
    }

    public Task<int> SaveLessonAttendanceAsync(
        int staffAllocationId,
        int staffTermlyId,
        string academicYear,
        string term,
        string subjectCode,
        string className,
        string stream,
        string category,
        string? section,
        DateTime lessonDate,
        int? periodId,
        string username,
        IReadOnlyList<StaffLessonAttendanceRecordDto> records,
        CancellationToken ct = default)
    {
        if (staffAllocationId <= 0) throw new ArgumentException("Invalid staff allocation id.");
        if (staffTermlyId <= 0) throw new ArgumentException("Invalid staff termly id.");
        academicYear = Required(academicYear, "Academic year");
        term = Required(term, "Term").ToUpperInvariant();
        subjectCode = Required(subjectCode, "Subject code").ToUpperInvariant();
        className = Required(className, "Class");
        if (lessonDate == default) throw new ArgumentException("Lesson date is required.");
        if (records == null) throw new ArgumentException("Attendance records are required.");
        // The repository trims each student number, so a blank one is refused before anything is
        // written.
        if (records.Any(r => r == null || string.IsNullOrWhiteSpace(r.StudentNumber)))
            throw new ArgumentException("Every attendance record needs a student number.");

        return _repository.SaveLessonAttendanceAsync(staffAllocationId, staffTermlyId, academicYear, term, subjectCode,
            className, stream, category, section, lessonDate, periodId, username, records, ct);
    }

    /// <summary>
    /// The BCrypt hash carries the salt it was made with (the same one stored beside it), so the
    /// hash alone verifies the password. A missing hash, or one that is not a valid BCrypt string
    /// (Verify throws), counts as a wrong password.
    /// </summary>
    private static bool PasswordMatches(string password, string passwordHash)
    {
        if (string.IsNullOrWhiteSpace(passwordHash))
            return false;

        try
        {
            return BCrypt.Net.BCrypt.Verify(password, passwordHash);
        }
        catch
        {
            return false;
        }
    }

    private static StaffPortalLoginResultDto Refused(string message) => new() { Success = false, Message = message };

    /// <summary>
    /// Returns the trimmed value, or throws ArgumentException naming the field when it is blank.
    /// </summary>
    private static string Required(string? value, string fieldName)
    {
        return string.IsNullOrWhiteSpace(value) ? throw new ArgumentException($"{fieldName} is required.") : value.Trim();
    }
}
