using System.Collections.Generic;

namespace LanvoVik.DTOs.Finance
{
    /// <summary>
    /// Totals of one academic year and term (spfin_GetFinanceSummary); properties match the
    /// procedure's column names.
    /// </summary>
    public class FinanceSummaryDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
    }

    /// <summary>
    /// Term totals of one class.
    /// </summary>
    public class FinanceSummaryByClassDTO
    {
        public string ClassName { get; set; } = string.Empty;
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
    }

    /// <summary>
    /// Term totals of one fee type.
    /// </summary>
    public class FinanceSummaryByFeeTypeDTO
    {
        public int FeeTypeId { get; set; }
        public string FeeName { get; set; } = string.Empty;
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
    }

    /// <summary>
    /// A student's balance (spfin_GetStudentBalance, spfin_GetStudentBalancesByClass); properties
    /// match the procedures' column names.
    /// </summary>
    public class StudentBalanceDTO
    {
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
    }

    /// <summary>
    /// A student's balance left in the previous term, with the decision taken on it
    /// (spfin_GetPreviousTermBalances). The same rows are posted back in
    /// PreviousTermBalanceActionRequestDto.Students, so the members that may be blank are
    /// nullable.
    /// </summary>
    public class PreviousTermBalanceDto
    {
        public int RowNum { get; set; }
        public int FromStudentTermId { get; set; }
        public int? ToStudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string? StudentName { get; set; }
        public string ClassName { get; set; } = string.Empty;
        public string? Section { get; set; }
        public string? Stream { get; set; }
        public string? CurrentStatus { get; set; }
        public decimal ExpectedAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal PreviousBalance { get; set; }
        public string? ActionStatus { get; set; }
    }

    /// <summary>
    /// Body recording one decision (ActionCode) on the previous-term balances of the listed
    /// students.
    /// </summary>
    public class PreviousTermBalanceActionRequestDto
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string FromTerm { get; set; } = string.Empty;
        public string ToTerm { get; set; } = string.Empty;
        public string ActionCode { get; set; } = string.Empty;
        public string? Reason { get; set; }
        public string? ApprovedBy { get; set; }
        public List<PreviousTermBalanceDto> Students { get; set; } = new List<PreviousTermBalanceDto>();
    }

    /// <summary>
    /// Body for carrying a class's previous-term balances into the new term.
    /// </summary>
    public class PostPreviousTermBalancesRequestDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string FromTerm { get; set; } = string.Empty;
        public string ToTerm { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string? Section { get; set; }
        public string? ApprovedBy { get; set; }
    }
}
