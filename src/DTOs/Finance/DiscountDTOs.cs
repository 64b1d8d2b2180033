/*
 * Holds the two shapes of a student fee discount: the body that grants one to a student term, and
 * the ledger row that reports a student's allocated fee, discount and expected fee side by side.
 */
namespace LanvoVik.DTOs.Finance
{
    /// <summary>
    /// Body granting a discount to one student term; Amount must be greater than zero.
    /// </summary>
    public class StudentFeeDiscountRequestDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        /// <summary>
        /// Section, Reason and Username may be null; the other text fields start as empty strings
        /// and the numbers as zero.
        /// </summary>
        public string? Section { get; set; }
        public decimal Amount { get; set; }
        public string? Reason { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// One student row of the discount ledger (spfin_GetStudentDiscountLedger).
    /// </summary>
    public class StudentDiscountLedgerDTO
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string Section { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        /// <summary>
        /// The three amounts are plain stored values; this type does not derive any of them from
        /// the others.
        /// </summary>
        public decimal AllocatedFee { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ExpectedFee { get; set; }
    }
}
