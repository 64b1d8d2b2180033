/*
 * Declares finance data access for fee structures and fee types, per-student fees, class ledgers
 * and charges, payment processing and receipts, balances, carrying previous-term balances into a
 * new term, and fee discounts. Reporting reads filter by academic year and term, passed as
 * strings.
 */
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Finance;

namespace LanvoVik.Repositories.Finance
{
    public interface IFinanceRepository
    {
        // Fee Structure
        Task<PagedResultDTO<FeeStructureDTO>> GetAllFeeStructuresPagedAsync(int pageNo, int pageSize);
        Task<IEnumerable<FeeStructureDTO>> GetAllFeeStructuresAsync();
        Task<FeeStructureDTO> GetFeeStructureByIdAsync(int feeStructureId);
        Task<FeeStructureDTO> CreateFeeStructureAsync(FeeStructureCreateDTO dto);
        Task<FeeStructureDTO> UpdateFeeStructureAsync(int feeStructureId, FeeStructureCreateDTO dto);
        Task<bool> DeleteFeeStructureAsync(int feeStructureId);

        // Fee Type
        Task<IEnumerable<FeeTypeDTO>> GetAllFeeTypesAsync();
        Task<FeeTypeDTO> CreateFeeTypeAsync(FeeTypeDTO dto);
        /// <summary>
        /// UpdateFeeTypeAsync takes no separate id, unlike UpdateFeeStructureAsync and
        /// UpdateStudentFeeAsync, so the record to change is identified from the DTO alone.
        /// </summary>
        Task<FeeTypeDTO> UpdateFeeTypeAsync(FeeTypeDTO dto);
        Task<bool> DeleteFeeTypeAsync(int feeTypeId);

        // Student Fees
        Task<IEnumerable<StudentFeeDTO>> GetStudentFeesAsync(string studentNumber);
        Task<StudentFeeDTO> CreateStudentFeeAsync(StudentFeeCreateDTO dto);
        Task<StudentFeeDTO> UpdateStudentFeeAsync(int studentFeeId, StudentFeeCreateDTO dto);
        /// <summary>
        /// paymentCode and searchTerm default to null and status defaults to "Active", so a caller
        /// that omits status gets the Active filter.
        /// </summary>
        Task<IEnumerable<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(string academicYear, string term, string className, string section, string? paymentCode = null, string? searchTerm = null, string status = "Active");

        // Finance management
        Task<IEnumerable<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(string academicYear, string term, string className, string? section = null, int? studentTermId = null);
        Task<IEnumerable<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber);
        Task<PaymentResult> ProcessPaymentAsync(PaymentRequestDTO dto);
        /// <summary>
        /// Returns a List rather than IEnumerable, and top defaults to 10.
        /// </summary>
        Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10);

        Task<ReceiptDTO> GetReceiptByNumberAsync(string receiptNumber);
        Task<bool> GenerateStudentFeesAsync(GenerateStudentFeesDTO dto);
        Task<FinanceSummaryDTO> GetFinanceSummaryAsync(string academicYear, string term);

        Task<StudentBalanceDTO> GetStudentBalanceAsync(string studentNumber);
        Task<IEnumerable<StudentBalanceDTO>> GetStudentBalancesByClassAsync(string academicYear, string term, string className);

        /// <summary>
        /// fromTerm and toTerm share one academicYear parameter, so a single call cannot span two
        /// academic years. className, status and searchTerm are nullable filters.
        /// </summary>
        Task<List<PreviousTermBalanceDto>> GetPreviousTermBalancesAsync(
   string academicYear,
   string fromTerm,
   string toTerm,
   string? className,
   string? status,
   string? searchTerm);

        /// <summary>
        /// Returns a bare Task, so a caller learns the outcome only from completion or an
        /// exception.
        /// </summary>
        Task SavePreviousTermBalanceActionAsync(PreviousTermBalanceActionRequestDto request);

        Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO dto);


        Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO dto);
        /// <summary>
        /// Unlike the fee ledger, className and section are nullable here and status has no default
        /// value.
        /// </summary>
        Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(string academicYear, string term, string? className, string? section, string? searchTerm, string? status);
    }
}
