using System;

namespace LanvoVik.DTOs.Finance
{
    /// <summary>
    /// A fee type, both as request body (create/update) and as a row of spfin_GetFeeTypes /
    /// spfin_CreateFeeType. Properties match the procedures' column names.
    /// </summary>
    public class FeeTypeDTO
    {
        public int FeeTypeId { get; set; }
        public string? FeeCode { get; set; }
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public bool IsOptional { get; set; }
        public bool IsActive { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// A fee structure row as returned by the spfin_*FeeStructure* procedures; properties match
    /// their column names.
    /// </summary>
    public class FeeStructureDTO
    {
        public int FeeStructureId { get; set; }
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string Section { get; set; } = string.Empty;
        public int FeeTypeId { get; set; }
        public string FeeName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
        public string Status { get; set; } = string.Empty;
    }

    /// <summary>
    /// Body for creating or updating a fee structure. Blank Section means "ALL", blank Status
    /// means "Active" and a blank Username falls back to the server's account name.
    /// </summary>
    public class FeeStructureCreateDTO
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Section { get; set; }
        public int FeeTypeId { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
        public string? Status { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// Year, term and class whose student fees are generated from the fee structures.
    /// </summary>
    public class GenerateStudentFeesDTO
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
    }

    /// <summary>
    /// One fee line of a student (spfin_GetStudentFees, spfin_CreateStudentFee), also used as the
    /// student block of a receipt.
    /// </summary>
    public class StudentFeeDTO
    {
        public int StudentFeeId { get; set; }
        public int? StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string Stream { get; set; } = string.Empty;
        public string PaymentCode { get; set; } = string.Empty;
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
    }

    /// <summary>
    /// Body for creating or updating one student fee line.
    /// </summary>
    public class StudentFeeCreateDTO
    {
        public string StudentNumber { get; set; } = string.Empty;
        public int? StudentTermId { get; set; }
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
    }

    /// <summary>
    /// One student row of the fee grid: expected, paid and outstanding amounts.
    /// </summary>
    public class StudentFeeGridDTO
    {
        public int RowNum { get; set; }
        public int StudentFeeId { get; set; }
        public int? StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? ClassName { get; set; }
        public decimal ExpectedFee { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal OutstandingBalance { get; set; }
        public string PaymentStatus { get; set; } = string.Empty;
        public DateTime? LastPaymentDate { get; set; }
    }

    /// <summary>
    /// One student row of the class fee ledger (spfin_GetStudentFeeLedger).
    /// </summary>
    public class StudentFeeLedgerDTO
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string Section { get; set; } = string.Empty;
        public string? PaymentCode { get; set; }
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
        public decimal CarriedForwardAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal GrossOutstandingBalance { get; set; }
        public string PaymentStatus { get; set; } = string.Empty;
    }

    /// <summary>
    /// One charge of the class or of one student term (spfin_GetStudentFeeCharges).
    /// </summary>
    public class StudentFeeChargeDTO
    {
        public int FeeStructureId { get; set; }
        public string FeeName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? Section { get; set; }
        public decimal Amount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
        public string? ChargeSource { get; set; }
    }
}
