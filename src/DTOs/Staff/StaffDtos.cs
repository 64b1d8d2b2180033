/*
 * Data shapes for staff administration: the staff master record with its save payload and status
 * change, one record per staff member per term, a request to copy term records between terms, and
 * the allocations that hang off a term record. Read shapes carry audit fields (created and
 * modified date and user), while save and update shapes carry a single Username instead. An
 * allocation points to its term record through StaffTermlyId, and a term record points to the
 * staff member through StaffId, so the chain runs staff, then term, then allocation.
 */
using System;

namespace LanvoVik.DTOs.Staff;

/// <summary>
/// One staff master record as the staff procedures return it.
/// </summary>
public class StaffMasterDto
{
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string? Title { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? OtherName { get; set; }
    /// <summary>
    /// FullName is a separate stored field beside FirstName, LastName and OtherName; nothing here
    /// builds it from them, so it can differ from them if they are filled separately.
    /// </summary>
    public string FullName { get; set; } = string.Empty;
    public string? Gender { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? Nationality { get; set; }
    public string? NIN { get; set; }
    public string? NationalId { get; set; }
    public string? PhoneNumber { get; set; }
    public string? AlternativePhone { get; set; }
    public string? EmailAddress { get; set; }
    public string? PhysicalAddress { get; set; }
    public string? District { get; set; }
    public string? MaritalStatus { get; set; }
    public DateTime? DateJoined { get; set; }
    public string? PhotoPath { get; set; }
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public string? EmergencyContactRelationship { get; set; }
    public string? BankName { get; set; }
    public string? BankBranch { get; set; }
    public string? BankAccountName { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? TIN { get; set; }
    public string? NSSFNumber { get; set; }
    public string? HighestQualification { get; set; }
    public string? Profession { get; set; }
    /// <summary>
    /// Status defaults to ACTIVE, so a record built without setting it reads as active.
    /// </summary>
    public string Status { get; set; } = "ACTIVE";
    public DateTime? ExitDate { get; set; }
    public string? ExitReason { get; set; }
    /// <summary>
    /// CreatedDate is non-nullable and reads DateTime.MinValue if unset, while ModifiedDate can be
    /// null.
    /// </summary>
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}

/// <summary>
/// Incoming save payload for a staff master record. A null StaffId marks a new record.
/// </summary>
public class StaffMasterSaveDto
{
    public int? StaffId { get; set; }
    /// <summary>
    /// StaffNumber is nullable here, unlike in StaffMasterDto, so a save payload may arrive without
    /// one.
    /// </summary>
    public string? StaffNumber { get; set; }
    public string? Title { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? OtherName { get; set; }
    public string? Gender { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? Nationality { get; set; }
    public string? NIN { get; set; }
    public string? NationalId { get; set; }
    public string? PhoneNumber { get; set; }
    public string? AlternativePhone { get; set; }
    public string? EmailAddress { get; set; }
    public string? PhysicalAddress { get; set; }
    public string? District { get; set; }
    public string? MaritalStatus { get; set; }
    public DateTime? DateJoined { get; set; }
    public string? PhotoPath { get; set; }
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public string? EmergencyContactRelationship { get; set; }
    public string? BankName { get; set; }
    public string? BankBranch { get; set; }
    public string? BankAccountName { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? TIN { get; set; }
    public string? NSSFNumber { get; set; }
    public string? HighestQualification { get; set; }
    public string? Profession { get; set; }
    /// <summary>
    /// An omitted Status keeps the ACTIVE default rather than arriving empty.
    /// </summary>
    public string Status { get; set; } = "ACTIVE";
    public DateTime? ExitDate { get; set; }
    public string? ExitReason { get; set; }
    /// <summary>
    /// The payload has no CreatedBy, ModifiedBy or dates; Username is its only field naming who
    /// makes the change.
    /// </summary>
    public string? Username { get; set; }
}

/// <summary>
/// A status change for one staff member, with the exit details that go with leaving.
/// </summary>
public class StaffStatusUpdateDto
{
    /// <summary>
    /// Unlike the master shapes, Status here starts as an empty string, not ACTIVE, so a request
    /// that leaves it out carries an empty status.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// ExitDate and ExitReason are optional, so a change that is not a departure can leave both
    /// null.
    /// </summary>
    public DateTime? ExitDate { get; set; }
    public string? ExitReason { get; set; }
    public string? Username { get; set; }
}

/// <summary>
/// One staff member's record for one term, with the department and position names joined in.
/// </summary>
public class StaffTermlyDto
{
    public int StaffTermlyId { get; set; }
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    /// <summary>
    /// The term is identified by the AcademicYear and Term strings, not by a numeric term id.
    /// </summary>
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    /// <summary>
    /// Department and position each come as an id, a code and a name, all nullable, so a term
    /// record may have neither assigned.
    /// </summary>
    public int? DepartmentId { get; set; }
    public string? DepartmentCode { get; set; }
    public string? DepartmentName { get; set; }
    public int? PositionId { get; set; }
    public string? PositionCode { get; set; }
    public string? PositionName { get; set; }
    public string? StaffCategory { get; set; }
    public string? EmploymentType { get; set; }
    public bool IsTeachingStaff { get; set; }
    public bool IsManagement { get; set; }
    /// <summary>
    /// The period limits are nullable, so null means no limit recorded, which is different from
    /// zero.
    /// </summary>
    public int? ExpectedPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerDay { get; set; }
    public bool AllowDoublePeriods { get; set; }
    public DateTime? ContractStartDate { get; set; }
    public DateTime? ContractEndDate { get; set; }
    public DateTime? DateStartedTerm { get; set; }
    public DateTime? DateEndedTerm { get; set; }
    public string Status { get; set; } = "ACTIVE";
    public string? Remarks { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}

/// <summary>
/// Copies the termly records of one term into another; a null StaffId copies every staff member.
/// </summary>
public class CopyStaffTermlyDto
{
    /// <summary>
    /// The source and target terms are each an AcademicYear and Term string pair; all four start
    /// empty when not supplied.
    /// </summary>
    public string FromAcademicYear { get; set; } = string.Empty;
    public string FromTerm { get; set; } = string.Empty;
    public string ToAcademicYear { get; set; } = string.Empty;
    public string ToTerm { get; set; } = string.Empty;
    public int? StaffId { get; set; }
    /// <summary>
    /// CopyAllocations is false unless set, so a request that omits it does not ask for allocations
    /// to be copied.
    /// </summary>
    public bool CopyAllocations { get; set; }
    public string? Username { get; set; }
}

/// <summary>
/// One teaching or class-teacher allocation of a staff member for a term.
/// </summary>
public class StaffAllocationDto
{
    public int StaffAllocationId { get; set; }
    /// <summary>
    /// StaffTermlyId ties the allocation to one term record; StaffId, StaffNumber, StaffName,
    /// AcademicYear and Term repeat the staff member's and the term's details alongside it.
    /// </summary>
    public int StaffTermlyId { get; set; }
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    /// <summary>
    /// AllocationType defaults to SUBJECT when not set.
    /// </summary>
    public string AllocationType { get; set; } = "SUBJECT";
    public bool IsOptional { get; set; }
    /// <summary>
    /// IsOptional and OptionGroup are stored independently; nothing here checks that an optional
    /// allocation has a group.
    /// </summary>
    public string? OptionGroup { get; set; }
    public string? SubjectCode { get; set; }
    public string? ClassName { get; set; }
    public string? Stream { get; set; }
    public string? Category { get; set; }
    public string? Section { get; set; }
    /// <summary>
    /// IsSubjectTeacher, IsClassTeacher and IsPrimaryAllocation are independent flags, so one
    /// allocation may set several at once.
    /// </summary>
    public bool IsSubjectTeacher { get; set; }
    public bool IsClassTeacher { get; set; }
    public bool IsPrimaryAllocation { get; set; }
    public bool IsTimetabled { get; set; }
    /// <summary>
    /// The weekly and daily limits are nullable and not checked against each other here; for
    /// example, PeriodsPerWeek 7 with MaximumPeriodsPerWeek 6 is held without error.
    /// </summary>
    public int? PeriodsPerWeek { get; set; }
    public int? MinimumPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerDay { get; set; }
    public bool AllowDoublePeriods { get; set; }
    public int? PreferredDoublePeriods { get; set; }
    /// <summary>
    /// Priority defaults to 100 when not set.
    /// </summary>
    public int Priority { get; set; } = 100;
    /// <summary>
    /// EffectiveFrom and EffectiveTo are nullable, so either end of the allocation's date range may
    /// be open.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public string Status { get; set; } = "ACTIVE";
    public string? Remarks { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}

/// <summary>
/// Incoming save payload for an allocation. A null StaffAllocationId marks a new allocation.
/// </summary>
public class StaffAllocationSaveDto
{
    public int? StaffAllocationId { get; set; }
    public int StaffTermlyId { get; set; }
    /// <summary>
    /// AllocationType is a nullable string with no default here, unlike the SUBJECT default on
    /// StaffAllocationDto, so an omitted type arrives as null.
    /// </summary>
    public string? AllocationType { get; set; }
    public bool IsOptional { get; set; }
    public string? OptionGroup { get; set; }
    public string? SubjectCode { get; set; }
    public string? ClassName { get; set; }
    public string? Stream { get; set; }
    public string? Category { get; set; }
    public string? Section { get; set; }
    public bool IsSubjectTeacher { get; set; }
    public bool IsClassTeacher { get; set; }
    public bool IsPrimaryAllocation { get; set; }
    public bool IsTimetabled { get; set; }
    public int? PeriodsPerWeek { get; set; }
    public int? MinimumPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerDay { get; set; }
    public bool AllowDoublePeriods { get; set; }
    public int? PreferredDoublePeriods { get; set; }
    /// <summary>
    /// Priority and Status keep their defaults of 100 and ACTIVE when the payload omits them.
    /// </summary>
    public int Priority { get; set; } = 100;
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public string Status { get; set; } = "ACTIVE";
    public string? Remarks { get; set; }
    public string? Username { get; set; }
}
