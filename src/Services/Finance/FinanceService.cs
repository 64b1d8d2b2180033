/*
 * Exposes finance operations (fee types, fee structures, student fees and their generation,
 * receipts, payments, ledgers, balances, discounts and previous-term balances) by forwarding each
 * call to the injected finance repository and returning its result. No method here validates,
 * transforms or caches anything, so none of the rules on amounts, statuses or persistence are
 * applied in this class. Some methods first write an information log entry with the keys they were
 * given, and the rest call straight through. The class keeps no state beyond its two injected
 * dependencies, so its methods may be called in any order.
 */
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Finance;
using LanvoVik.Repositories.Finance;

namespace LanvoVik.Services.Finance
{
    public class FinanceService : IFinanceService
    {
        /// <summary>
        /// Every public method delegates to this repository with the same arguments in the same
        /// order, so replacing or mocking it changes all the behaviour of this service.
        /// </summary>
        private readonly IFinanceRepository _repository;
        private readonly ILogger<FinanceService> _logger;

        public FinanceService(
            IFinanceRepository repository,
            ILogger<FinanceService> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        public async Task<PagedResultDTO<FeeStructureDTO>> GetAllFeeStructuresPagedAsync(int pageNo, int pageSize)
        {
            // PageNo and PageSize are recorded as named structured-log properties rather than
            // formatted into the text. The values are not range-checked here, so a zero or
            // negative page reaches the repository as it is.
            _logger.LogInformation("Getting fee structures page {PageNo} size {PageSize}", pageNo, pageSize);
            return await _repository.GetAllFeeStructuresPagedAsync(pageNo, pageSize);
        }

        public async Task<IEnumerable<FeeTypeDTO>> GetAllFeeTypesAsync()
        {
            _logger.LogInformation("Getting all fee types");
            return await _repository.GetAllFeeTypesAsync();
        }

        public async Task<FeeTypeDTO> CreateFeeTypeAsync(FeeTypeDTO dto)
        {
            // dto.FeeName is read before the repository call, so a null dto throws a
            // NullReferenceException here and never reaches the repository.
            _logger.LogInformation("Creating fee type: {FeeName}", dto.FeeName);
            return await _repository.CreateFeeTypeAsync(dto);
        }

        public async Task<FeeTypeDTO> UpdateFeeTypeAsync(FeeTypeDTO dto)
        {
            _logger.LogInformation("Updating fee type: {FeeTypeId}", dto.FeeTypeId);
            return await _repository.UpdateFeeTypeAsync(dto);
        }

        public async Task<bool> DeleteFeeTypeAsync(int feeTypeId)
        {
            _logger.LogInformation("Deleting fee type: {FeeTypeId}", feeTypeId);
            return await _repository.DeleteFeeTypeAsync(feeTypeId);
        }

        public async Task<IEnumerable<FeeStructureDTO>> GetAllFeeStructuresAsync()
        {
            _logger.LogInformation("Getting all fee structures");
            return await _repository.GetAllFeeStructuresAsync();
        }

        public async Task<FeeStructureDTO?> GetFeeStructureByIdAsync(int feeStructureId)
        {
            // The fee-structure methods from here to DeleteFeeStructureAsync write no log entry.
            // The nullable result is passed back as it is, so callers must handle null.
            return await _repository.GetFeeStructureByIdAsync(feeStructureId);
        }

        public async Task<FeeStructureDTO> CreateFeeStructureAsync(FeeStructureCreateDTO dto)
        {
            return await _repository.CreateFeeStructureAsync(dto);
        }

        public async Task<FeeStructureDTO> UpdateFeeStructureAsync(int feeStructureId, FeeStructureCreateDTO dto)
        {
            return await _repository.UpdateFeeStructureAsync(feeStructureId, dto);
        }

        public async Task<bool> DeleteFeeStructureAsync(int feeStructureId)
        {
            return await _repository.DeleteFeeStructureAsync(feeStructureId);
        }

        public async Task<IEnumerable<StudentFeeDTO>> GetStudentFeesAsync(string studentNumber)
        {
            _logger.LogInformation("Getting student fees for: {StudentNumber}", studentNumber);
            return await _repository.GetStudentFeesAsync(studentNumber);
        }

        public async Task<StudentFeeDTO> CreateStudentFeeAsync(StudentFeeCreateDTO dto)
        {
            // dto.StudentNumber is read for the log first, so a null dto throws before the
            // repository is called.
            _logger.LogInformation("Creating student fee for: {StudentNumber}", dto.StudentNumber);
            return await _repository.CreateStudentFeeAsync(dto);
        }

        public async Task<StudentFeeDTO> UpdateStudentFeeAsync(int studentFeeId, StudentFeeCreateDTO dto)
        {
            _logger.LogInformation("Updating student fee: {StudentFeeId}", studentFeeId);
            return await _repository.UpdateStudentFeeAsync(studentFeeId, dto);
        }

        public async Task<bool> GenerateStudentFeesAsync(GenerateStudentFeesDTO dto)
        {
            // The slashes between AcademicYear, Term and Class are literal message text. The
            // repository's boolean is returned untouched.
            _logger.LogInformation("Generating student fees for: {AcademicYear}/{Term}/{Class}",
                dto.AcademicYear, dto.Term, dto.Class);
            return await _repository.GenerateStudentFeesAsync(dto);
        }

        public async Task<ReceiptDTO?> GetReceiptByNumberAsync(string receiptNumber)
        {
            return await _repository.GetReceiptByNumberAsync(receiptNumber);
        }

        /// <summary>
        /// C# binds optional values at compile time from the declared type. A caller holding an
        /// IFinanceService gets the interface's defaults, and only a caller typed as FinanceService
        /// gets "Active" and the nulls declared here.
        /// </summary>
        public async Task<IEnumerable<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(
            string academicYear, string term, string className, string section,
            string? paymentCode = null, string? searchTerm = null, string status = "Active")
        {
            return await _repository.GetStudentFeeLedgerAsync(
                academicYear, term, className, section, paymentCode, searchTerm, status);
        }

        public async Task<IEnumerable<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(
            string academicYear, string term, string className, string? section = null, int? studentTermId = null)
        {
            return await _repository.GetStudentFeeChargesAsync(
                academicYear, term, className, section, studentTermId);
        }

        public async Task<IEnumerable<StudentPaymentLineDTO>> GetStudentPaymentsAsync(
            string academicYear, string term, string studentNumber)
        {
            return await _repository.GetStudentPaymentsAsync(academicYear, term, studentNumber);
        }

        /// <summary>
        /// The PaymentResult is returned without logging or inspection, so whatever outcome the
        /// repository reports reaches the caller unchanged.
        /// </summary>
        public async Task<PaymentResult> ProcessPaymentAsync(PaymentRequestDTO dto)
        {
            return await _repository.ProcessPaymentAsync(dto);
        }

        /// <summary>
        /// top defaults to 10, follows the same compile-time default rule as the ledger method, and
        /// is forwarded without bounds checks.
        /// </summary>
        public async Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10)
        {
            return await _repository.GetLatestPaymentsAsync(top);
        }

        public async Task<FinanceSummaryDTO> GetFinanceSummaryAsync(string academicYear, string term)
        {
            _logger.LogInformation("Getting finance summary for: {AcademicYear}/{Term}",
                academicYear, term);
            return await _repository.GetFinanceSummaryAsync(academicYear, term);
        }

        public async Task<StudentBalanceDTO?> GetStudentBalanceAsync(string studentNumber)
        {
            _logger.LogInformation("Getting student balance for: {StudentNumber}", studentNumber);
            return await _repository.GetStudentBalanceAsync(studentNumber);
        }

        public async Task<IEnumerable<StudentBalanceDTO>> GetStudentBalancesByClassAsync(
            string academicYear, string term, string className)
        {
            _logger.LogInformation("Getting student balances for class: {AcademicYear}/{Term}/{Class}",
                academicYear, term, className);
            return await _repository.GetStudentBalancesByClassAsync(academicYear, term, className);
        }

        public async Task<List<PreviousTermBalanceDto>> GetPreviousTermBalancesAsync(
            string academicYear, string fromTerm, string toTerm, 
            string? className, string? status, string? searchTerm)
        {
            return await _repository.GetPreviousTermBalancesAsync(
                academicYear, fromTerm, toTerm, className, status, searchTerm);
        }

        public async Task<bool> SavePreviousTermBalanceActionAsync(PreviousTermBalanceActionRequestDto request)
        {
            await _repository.SavePreviousTermBalanceActionAsync(request);
            // The save's outcome is not examined. true is returned whenever the awaited call
            // completes, and an exception from the save propagates instead of producing false.
            return true;
        }

        public async Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO dto)
        {
            return await _repository.PostPreviousTermBalancesToNewTermAsync(dto);
        }

        public async Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO dto)
        {
            return await _repository.SaveStudentFeeDiscountAsync(dto);
        }

        public async Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(
            string academicYear, string term, string? className, string? section, string? searchTerm, string? status)
        {
            return await _repository.GetStudentDiscountLedgerAsync(academicYear, term, className, section, searchTerm, status);
        }
    }
}
