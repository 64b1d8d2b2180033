/*
 * Shapes the enrollment dashboard as one object: a summary of head counts and admission counts,
 * several lists of name-and-count groups, and a list of recently admitted students. All the group
 * lists share one type. Gender, class, section, payment code and monthly figures are told apart
 * only by the list that holds them.
 */
namespace LanvoVik.DTOs.Master;

public sealed class EnrollmentDashboardGroupDto
{
    /// <summary>
    /// Starts as an empty string, so a group whose name was never set shows as blank instead of
    /// null.
    /// </summary>
    public string GroupName { get; set; } = "";
    public int TotalCount { get; set; }
}

public sealed class EnrollmentDashboardStudentDto
{
    public int RowNum { get; set; }
    public int StudentId { get; set; }
    public string StudentNumber { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string OtherName { get; set; } = "";
    public string Gender { get; set; } = "";
    public string DefaultClass { get; set; } = "";
    public string DefaultStream { get; set; } = "";
    public string DefaultSection { get; set; } = "";
    public string Category { get; set; } = "";
    public string PaymentCode { get; set; } = "";
    /// <summary>
    /// Nullable, so a student without an entry date stays null instead of taking DateTime's default
    /// value.
    /// </summary>
    public DateTime? EntryDate { get; set; }
    public string Status { get; set; } = "";
}

/// <summary>
/// Head counts and admission counts for the first result set of the enrollment dashboard.
/// </summary>
public sealed class EnrollmentDashboardSummaryDto
{
    public int TotalStudents { get; set; }
    public int ActiveStudents { get; set; }
    public int InactiveStudents { get; set; }
    public int AdmissionsToday { get; set; }
    public int AdmissionsThisWeek { get; set; }
    public int AdmissionsThisMonth { get; set; }
    public int AdmissionsThisYear { get; set; }
}

public sealed class EnrollmentDashboardDto
{
    /// <summary>
    /// Created up front, so the dashboard always has a summary, with zero counts until something
    /// fills it.
    /// </summary>
    public EnrollmentDashboardSummaryDto Summary { get; set; } = new();

    public List<EnrollmentDashboardGroupDto> GenderGroups { get; set; } = new();
    public List<EnrollmentDashboardGroupDto> ClassGroups { get; set; } = new();
    public List<EnrollmentDashboardGroupDto> SectionGroups { get; set; } = new();
    public List<EnrollmentDashboardGroupDto> PaymentCodeGroups { get; set; } = new();
    public List<EnrollmentDashboardGroupDto> MonthlyAdmissions { get; set; } = new();

    public List<EnrollmentDashboardStudentDto> LatestAdmissions { get; set; } = new();
}
