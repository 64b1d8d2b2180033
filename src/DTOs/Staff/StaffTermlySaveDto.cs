/*
 * Carries one staff member's settings for one academic year and term: department, position,
 * category, teaching-load limits, contract and term dates, and status. StaffTermlyId is nullable,
 * so a save may carry no id of its own. StaffId, AcademicYear and Term say whose term it is.
 */
using System;

namespace LanvoVik.DTOs.Staff;

public class StaffTermlySaveDto
{
    public int? StaffTermlyId { get; set; }
    public int StaffId { get; set; }
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public int? DepartmentId { get; set; }
    public int? PositionId { get; set; }
    public string? StaffCategory { get; set; }
    public string? EmploymentType { get; set; }
    public bool IsTeachingStaff { get; set; }
    public bool IsManagement { get; set; }
    /// <summary>
    /// Both load limits are nullable, so a save can set no limit at all.
    /// </summary>
    public int? ExpectedPeriodsPerWeek { get; set; }
    public int? MaximumPeriodsPerDay { get; set; }
    /// <summary>
    /// If omitted, double periods are allowed and Status comes in as ACTIVE.
    /// </summary>
    public bool AllowDoublePeriods { get; set; } = true;
    public DateTime? ContractStartDate { get; set; }
    public DateTime? ContractEndDate { get; set; }
    public DateTime? DateStartedTerm { get; set; }
    public DateTime? DateEndedTerm { get; set; }
    public string Status { get; set; } = "ACTIVE";
    public string? Remarks { get; set; }
    public string? Username { get; set; }
}
