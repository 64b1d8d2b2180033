/*
 * Validates and normalizes staff requests, then hands them to a repository. The requests cover
 * staff master records, per-term staff records, teaching allocations, status changes, copying
 * termly records between terms and staff portal identity checks. Each public method trims text,
 * turns blank strings into null, upper-cases codes and statuses, fills defaults and checks ranges
 * and date order. Any failed check throws ArgumentException before the repository is reached. Save
 * and status methods overwrite fields on the passed request, so the caller's object holds the
 * normalized values afterwards. The class keeps no state apart from the injected repository, and
 * every method returns the repository's task without awaiting it.
 */
using LanvoVik.DTOs.Staff;
using LanvoVik.Repositories.Staff;

namespace LanvoVik.Services.Staff;

public class StaffService : IStaffService
{
    /// <summary>
    /// Every load, save, copy and verify call is forwarded here once validation has passed.
    /// </summary>
    private readonly IStaffRepository _repository;

    public StaffService(IStaffRepository repository)
    {
        _repository = repository;
    }

    public Task<IReadOnlyList<StaffMasterDto>> LoadStaffMasterAsync(int? lastStaffId, int pageSize, string? search, string? status, CancellationToken cancellationToken = default)
    {
        // Keeps page size within 1 to 500, so 0 becomes 1, 1000 becomes 500 and 50 is left as it
        // is; lastStaffId is passed on unchanged.
        pageSize = Math.Clamp(pageSize, 1, 500);
        // A blank search or status becomes null, and status is upper-cased, so " active " reaches
        // the repository as "ACTIVE".
        return _repository.LoadStaffMasterAsync(lastStaffId, pageSize, Clean(search), NormalizeStatus(status), cancellationToken);
    }

    public Task<StaffMasterDto> GetStaffMasterAsync(int staffId, CancellationToken cancellationToken = default)
    {
        // The method is not async, so the exception is thrown from the call itself rather than
        // through the returned task.
        if (staffId <= 0) throw new ArgumentException("Invalid staff id.");
        return _repository.GetStaffMasterAsync(staffId, cancellationToken);
    }

    public Task<StaffMasterDto> SaveStaffMasterAsync(StaffMasterSaveDto request, CancellationToken cancellationToken = default)
    {
        // Required trims names and rejects null or whitespace, so "  Ann " is stored as "Ann".
        request.FirstName = Required(request.FirstName, "First name");
        request.LastName = Required(request.LastName, "Last name");
        request.StaffNumber = Clean(request.StaffNumber);
        request.Title = Clean(request.Title);
        request.OtherName = Clean(request.OtherName);
        // Code-like fields go through Upper: "f" becomes "F", and a blank value becomes null
        // rather than an empty string.
        request.Gender = Upper(request.Gender);
        request.Nationality = Clean(request.Nationality);
        request.NIN = Upper(request.NIN);
        request.NationalId = Clean(request.NationalId);
        request.PhoneNumber = Clean(request.PhoneNumber);
        request.AlternativePhone = Clean(request.AlternativePhone);
        request.EmailAddress = Clean(request.EmailAddress);
        request.PhysicalAddress = Clean(request.PhysicalAddress);
        request.District = Clean(request.District);
        request.MaritalStatus = Upper(request.MaritalStatus);
        request.PhotoPath = Clean(request.PhotoPath);
        request.EmergencyContactName = Clean(request.EmergencyContactName);
        request.EmergencyContactPhone = Clean(request.EmergencyContactPhone);
        request.EmergencyContactRelationship = Clean(request.EmergencyContactRelationship);
        request.BankName = Clean(request.BankName);
        request.BankBranch = Clean(request.BankBranch);
        request.BankAccountName = Clean(request.BankAccountName);
        request.BankAccountNumber = Clean(request.BankAccountNumber);
        request.TIN = Upper(request.TIN);
        request.NSSFNumber = Upper(request.NSSFNumber);
        request.HighestQualification = Clean(request.HighestQualification);
        request.Profession = Clean(request.Profession);
        // A missing or blank status defaults to ACTIVE; any other text is upper-cased and passed
        // on without checking it against a list.
        request.Status = NormalizeStatus(request.Status) ?? "ACTIVE";
        request.ExitReason = Clean(request.ExitReason);
        request.Username = Clean(request.Username);
        // Runs after Clean, so a whitespace-only email is already null and skipped; otherwise the
        // only requirement is an '@' somewhere in the text.
        if (!string.IsNullOrWhiteSpace(request.EmailAddress) && !request.EmailAddress.Contains('@')) throw new ArgumentException("Invalid email address.");
        // Only date parts are compared with the local DateTime.Today, so a birth date of today
        // passes.
        if (request.DateOfBirth.HasValue && request.DateOfBirth.Value.Date > DateTime.Today) throw new ArgumentException("Date of birth cannot be in the future.");
        // The check is skipped if either date is missing, and equal dates pass; only an exit date
        // strictly before the joining date is rejected.
        if (request.DateJoined.HasValue && request.ExitDate.HasValue && request.ExitDate.Value.Date < request.DateJoined.Value.Date) throw new ArgumentException("Exit date cannot be before date joined.");
        return _repository.SaveStaffMasterAsync(request, cancellationToken);
    }

    public Task<bool> SetStaffMasterStatusAsync(int staffId, StaffStatusUpdateDto request, CancellationToken cancellationToken = default)
    {
        if (staffId <= 0) throw new ArgumentException("Invalid staff id.");
        // Unlike the save path there is no ACTIVE default here: a blank status throws.
        request.Status = NormalizeStatus(request.Status) ?? throw new ArgumentException("Status is required.");
        request.ExitReason = Clean(request.ExitReason);
        request.Username = Clean(request.Username);
        return _repository.SetStaffMasterStatusAsync(staffId, request, cancellationToken);
    }

    public Task<IReadOnlyList<StaffTermlyDto>> LoadStaffTermlyAsync(string academicYear, string term, int? staffId, string? status, string? search, CancellationToken cancellationToken = default)
    {
        academicYear = Required(academicYear, "Academic year");
        // Term is trimmed and upper-cased, so "t1" and " T1 " are the same filter; the academic
        // year is only trimmed.
        term = Required(term, "Term").ToUpperInvariant();
        return _repository.LoadStaffTermlyAsync(academicYear, term, staffId, NormalizeStatus(status), Clean(search), cancellationToken);
    }

    public Task<StaffTermlyDto> GetStaffTermlyAsync(int staffTermlyId, CancellationToken cancellationToken = default)
    {
        if (staffTermlyId <= 0) throw new ArgumentException("Invalid staff termly id.");
        return _repository.GetStaffTermlyAsync(staffTermlyId, cancellationToken);
    }

    public Task<StaffTermlyDto> SaveStaffTermlyAsync(StaffTermlySaveDto request, CancellationToken cancellationToken = default)
    {
        if (request.StaffId <= 0) throw new ArgumentException("Staff is required.");
        request.AcademicYear = Required(request.AcademicYear, "Academic year");
        request.Term = Required(request.Term, "Term").ToUpperInvariant();
        request.StaffCategory = Upper(request.StaffCategory);
        request.EmploymentType = Upper(request.EmploymentType);
        request.Status = NormalizeStatus(request.Status) ?? "ACTIVE";
        request.Remarks = Clean(request.Remarks);
        request.Username = Clean(request.Username);
        // A null value compares false under the lifted operator, so a missing value passes and
        // only negatives throw.
        if (request.ExpectedPeriodsPerWeek < 0) throw new ArgumentException("Expected periods per week cannot be negative.");
        // The pattern does not match null, so null passes, while 0 and negatives throw.
        if (request.MaximumPeriodsPerDay is <= 0) throw new ArgumentException("Maximum periods per day must be greater than zero.");
        if (request.ContractStartDate.HasValue && request.ContractEndDate.HasValue && request.ContractEndDate.Value.Date < request.ContractStartDate.Value.Date) throw new ArgumentException("Contract end date cannot be before contract start date.");
        if (request.DateStartedTerm.HasValue && request.DateEndedTerm.HasValue && request.DateEndedTerm.Value.Date < request.DateStartedTerm.Value.Date) throw new ArgumentException("Term end date cannot be before term start date.");
        // Period limits are cleared only after they have been validated, so an invalid value still
        // throws for non-teaching staff even though it would be discarded.
        if (!request.IsTeachingStaff)
        {
            request.ExpectedPeriodsPerWeek = null;
            request.MaximumPeriodsPerDay = null;
        }
        return _repository.SaveStaffTermlyAsync(request, cancellationToken);
    }

    public Task<int> CopyStaffTermlyAsync(CopyStaffTermlyDto request, CancellationToken cancellationToken = default)
    {
        request.FromAcademicYear = Required(request.FromAcademicYear, "Source academic year");
        request.FromTerm = Required(request.FromTerm, "Source term").ToUpperInvariant();
        request.ToAcademicYear = Required(request.ToAcademicYear, "Target academic year");
        request.ToTerm = Required(request.ToTerm, "Target term").ToUpperInvariant();
        request.Username = Clean(request.Username);
        // The comparison runs on the normalized values, so the same year with "t1" as source and "
        // T1 " as target is rejected as identical.
        if (request.FromAcademicYear == request.ToAcademicYear && request.FromTerm == request.ToTerm) throw new ArgumentException("Source and target term cannot be the same.");
        return _repository.CopyStaffTermlyAsync(request, cancellationToken);
    }

    public Task<IReadOnlyList<StaffAllocationDto>> LoadStaffAllocationsAsync(string academicYear, string term, int? staffId, int? staffTermlyId, string? className, string? stream, string? category, string? section, string? subjectCode, bool? timetabledOnly, string? status, CancellationToken cancellationToken = default)
    {
        academicYear = Required(academicYear, "Academic year");
        term = Required(term, "Term").ToUpperInvariant();
        // Only the subject code is upper-cased; class, stream, category and section are just
        // trimmed and keep their case.
        return _repository.LoadStaffAllocationsAsync(academicYear, term, staffId, staffTermlyId, Clean(className), Clean(stream), Clean(category), Clean(section), Upper(subjectCode), timetabledOnly, NormalizeStatus(status), cancellationToken);
    }

    public Task<StaffAllocationDto> SaveStaffAllocationAsync(StaffAllocationSaveDto request, CancellationToken cancellationToken = default)
    {
        if (request.StaffTermlyId <= 0) throw new ArgumentException("Staff termly record is required.");
        // Defaulting to SUBJECT happens before the type branches below, so a blank type gets the
        // subject rules.
        request.AllocationType = Upper(request.AllocationType) ?? "SUBJECT";
        request.SubjectCode = Upper(request.SubjectCode);
        request.ClassName = Clean(request.ClassName);
        request.Stream = Clean(request.Stream);
        request.Category = Clean(request.Category);
        request.Section = Clean(request.Section);
        request.Status = NormalizeStatus(request.Status) ?? "ACTIVE";
        request.Remarks = Clean(request.Remarks);
        request.Username = Clean(request.Username);
        // These checks and flags override whatever the caller sent: a subject allocation always
        // ends up marked as subject teacher and timetabled.
        if (request.AllocationType == "SUBJECT")
        {
            if (string.IsNullOrWhiteSpace(request.SubjectCode)) throw new ArgumentException("Subject code is required for a subject allocation.");
            if (string.IsNullOrWhiteSpace(request.ClassName)) throw new ArgumentException("Class is required for a subject allocation.");
            if (request.PeriodsPerWeek is null or <= 0) throw new ArgumentException("Periods per week must be greater than zero.");
            request.IsSubjectTeacher = true;
            request.IsTimetabled = true;
        }
        // Subject code and periods are removed for class-teacher allocations. Types other than
        // SUBJECT and CLASS_TEACHER keep the caller's flags unchanged.
        if (request.AllocationType == "CLASS_TEACHER")
        {
            request.IsClassTeacher = true;
            request.IsSubjectTeacher = false;
            request.IsTimetabled = false;
            request.SubjectCode = null;
            request.PeriodsPerWeek = null;
        }
        // These limits apply to every allocation type, and a null value skips each check. For
        // example, minimum 4 with maximum 3 throws, while minimum 4 with a null maximum passes.
        if (request.MinimumPeriodsPerWeek is < 0) throw new ArgumentException("Minimum periods per week cannot be negative.");
        if (request.MaximumPeriodsPerWeek is <= 0) throw new ArgumentException("Maximum periods per week must be greater than zero.");
        if (request.MinimumPeriodsPerWeek.HasValue && request.MaximumPeriodsPerWeek.HasValue && request.MaximumPeriodsPerWeek < request.MinimumPeriodsPerWeek) throw new ArgumentException("Maximum periods per week cannot be less than minimum periods per week.");
        if (request.MaximumPeriodsPerDay is <= 0) throw new ArgumentException("Maximum periods per day must be greater than zero.");
        if (request.PreferredDoublePeriods is < 0) throw new ArgumentException("Preferred double periods cannot be negative.");
        if (request.EffectiveFrom.HasValue && request.EffectiveTo.HasValue && request.EffectiveTo.Value.Date < request.EffectiveFrom.Value.Date) throw new ArgumentException("Effective-to date cannot be before effective-from date.");
        // Clearing the option group for non-optional rows means a leftover group from the client
        // is never stored.
        request.OptionGroup = request.IsOptional ? Upper(request.OptionGroup) : null;
        // An optional allocation must be of type SUBJECT and carry a group of 1 to 100 characters
        // after trimming and upper-casing.
        if (request.IsOptional && (request.AllocationType != "SUBJECT" || string.IsNullOrWhiteSpace(request.OptionGroup) || request.OptionGroup.Length > 100)) throw new ArgumentException("Optional subjects require an option group of up to 100 characters.");
        return _repository.SaveStaffAllocationAsync(request, cancellationToken);
    }

    public Task<bool> SetStaffAllocationStatusAsync(int staffAllocationId, string status, string? username, CancellationToken cancellationToken = default)
    {
        if (staffAllocationId <= 0) throw new ArgumentException("Invalid staff allocation id.");
        status = NormalizeStatus(status) ?? throw new ArgumentException("Status is required.");
        // The status is normalized the same way as on save, and a blank username becomes null.
        return _repository.SetStaffAllocationStatusAsync(staffAllocationId, status, Clean(username), cancellationToken);
    }

    public Task<StaffPortalVerifiedDto> VerifyStaffPortalIdentityAsync(string staffNumber, string telephone, CancellationToken cancellationToken = default)
    {
        // Both values must be non-blank; they are trimmed but not upper-cased, so case is compared
        // as the repository compares it.
        staffNumber = Required(staffNumber, "Staff number");
        telephone = Required(telephone, "Telephone");
        return _repository.VerifyStaffPortalIdentityAsync(staffNumber.Trim(), telephone.Trim(), cancellationToken);
    }

    /// <summary>
    /// Returns a trimmed, non-null value or throws with the given field name, for example "Term is
    /// required."
    /// </summary>
    private static string Required(string? value, string fieldName)
    {
        var cleaned = Clean(value);
        return cleaned ?? throw new ArgumentException($"{fieldName} is required.");
    }

    /// <summary>
    /// Null, "" and "   " all become null, while "  x " becomes "x".
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    /// <summary>
    /// Uses the invariant culture, so the upper-cased text does not depend on the current thread
    /// culture.
    /// </summary>
    private static string? Upper(string? value) => Clean(value)?.ToUpperInvariant();
    /// <summary>
    /// Status normalization is the same as Upper; no set of allowed statuses is enforced here.
    /// </summary>
    private static string? NormalizeStatus(string? value) => Upper(value);
}
