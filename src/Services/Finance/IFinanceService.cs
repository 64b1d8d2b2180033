/*
 * Declares the finance contract: fee structures and fee types, per-student fee records, ledger,
 * charge and payment queries filtered by academic year, term and class, payment processing with
 * receipts, fee generation, balance reports, carrying previous-term balances forward, and
 * discounts. Academic year and term are passed as strings throughout, and students are named by
 * student number rather than a numeric id. Results come back as DTOs or bool flags.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Finance;

namespace LanvoVik.Services.Finance
{
    public interface IFinanceService
    {
        // Fee Structures
        Task<PagedResultDTO<FeeStructureDTO>> GetAllFeeStructuresPagedAsync(int pageNo, int pageSize);
        /// <summary>
        /// Unpaged counterpart of the paged query above, returning all fee structures in one
        /// sequence.
        /// </summary>
        Task<IEnumerable<FeeStructureDTO>> GetAllFeeStructuresAsync();
        Task<FeeStructureDTO> GetFeeStructureByIdAsync(int feeStructureId);
        Task<FeeStructureDTO> CreateFeeStructureAsync(FeeStructureCreateDTO dto);
        /// <summary>
        /// Update reuses the create DTO and takes the id as a separate argument, whereas
        /// UpdateFeeTypeAsync receives only the DTO.
        /// </summary>
        Task<FeeStructureDTO> UpdateFeeStructureAsync(int feeStructureId, FeeStructureCreateDTO dto);
        Task<bool> DeleteFeeStructureAsync(int feeStructureId);

        // Fee Types
        Task<IEnumerable<FeeTypeDTO>> GetAllFeeTypesAsync();
        Task<FeeTypeDTO> CreateFeeTypeAsync(FeeTypeDTO dto);
        Task<FeeTypeDTO> UpdateFeeTypeAsync(FeeTypeDTO dto);
        Task<bool> DeleteFeeTypeAsync(int feeTypeId);

        // Student Fees / Billing
        Task<IEnumerable<StudentFeeDTO>> GetStudentFeesAsync(string studentNumber);
        Task<StudentFeeDTO> CreateStudentFeeAsync(StudentFeeCreateDTO dto);
        Task<StudentFeeDTO> UpdateStudentFeeAsync(int studentFeeId, StudentFeeCreateDTO dto);

        // Advanced Ledger
        Task<IEnumerable<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(
            string academicYear,
            string term,
            string className,
            string section = null,
            string paymentCode = null,
            string searchTerm = null,
            string status = "Active"
        );

        /// <summary>
        /// Only academic year, term and class name are required here, and section and studentTermId
        /// default to null. This query has no status filter, unlike the ledger query above, whose
        /// status defaults to "Active" when omitted.
        /// </summary>
        Task<IEnumerable<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(
            string academicYear,
            string term,
            string className,
            string section = null,
            int? studentTermId = null
        );

        Task<IEnumerable<StudentPaymentLineDTO>> GetStudentPaymentsAsync(
            string academicYear,
            string term,
            string studentNumber
        );

        // Payments
    Task<PaymentResult> ProcessPaymentAsync(PaymentRequestDTO dto);
        /// <summary>
        /// Callers that omit top pass 10.
        /// </summary>
        Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10);
        Task<ReceiptDTO> GetReceiptByNumberAsync(string receiptNumber);

        // Generation
        Task<bool> GenerateStudentFeesAsync(GenerateStudentFeesDTO dto);

        // Reports / Balances
        Task<FinanceSummaryDTO> GetFinanceSummaryAsync(string academicYear, string term);
        Task<StudentBalanceDTO> GetStudentBalanceAsync(string studentNumber);
        Task<IEnumerable<StudentBalanceDTO>> GetStudentBalancesByClassAsync(string academicYear, string term, string className);

        // Enhanced Previous Balances (grouped)
        Task<List<PreviousTermBalanceDto>> GetPreviousTermBalancesAsync(
            string academicYear,
            string fromTerm,
            string toTerm,
            string className,
            string status,
            string searchTerm
        );
        /// <summary>
        /// The grouped listing above takes both a fromTerm and a toTerm, while this action receives
        /// a single request DTO and reports its outcome as a bool.
        /// </summary>
        Task<bool> SavePreviousTermBalanceActionAsync(PreviousTermBalanceActionRequestDto request);

        // Post to next term
        Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO dto);

        // Discounts
        Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO dto);
        /// <summary>
        /// All six filters are required parameters with no defaults, unlike the fee ledger query.
        /// </summary>
        Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(
            string academicYear,
            string term,
            string className,
            string section,
            string searchTerm,
            string status);
    }
}
