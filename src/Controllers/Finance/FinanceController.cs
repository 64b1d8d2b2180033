/*
 * Serves the finance HTTP API for fee structures, fee types, student fee ledgers and charges,
 * payments and receipts, summaries, balances, carry-over of previous term balances and discounts.
 * Each action takes its route, query or body values, passes them straight to the injected
 * IFinanceService, and wraps what comes back in a response envelope carrying Success, Message,
 * Data and often a UTC Timestamp. The controller keeps no state of its own beyond the two injected
 * fields, so calls can come in any order. Many actions catch exceptions, log them and answer 500
 * with Success false, while the rest let exceptions propagate to whatever pipeline handling is
 * configured.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Finance;
using LanvoVik.Services.Finance;

namespace LanvoVik.Controllers.Finance
{
    /// <summary>
    /// ApiController makes ASP.NET Core answer 400 on its own when model binding or validation
    /// fails, before any action body runs, and it infers [FromBody] for complex parameters and
    /// query binding for simple ones; the [controller] token resolves the base route to
    /// api/Finance.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class FinanceController : ControllerBase
    {
        /// <summary>
        /// All data access and business rules run behind this service; every action here only
        /// shapes its inputs and the HTTP response.
        /// </summary>
        private readonly IFinanceService _financeService;
        /// <summary>
        /// Only the catch blocks use this logger, and only to record failures along with the
        /// exception and its stack trace.
        /// </summary>
        private readonly ILogger<FinanceController> _logger;

        /// <summary>
        /// Both dependencies come from dependency injection and are stored as given, with no null
        /// checks.
        /// </summary>
        public FinanceController(IFinanceService financeService, ILogger<FinanceController> logger)
        {
            _financeService = financeService;
            _logger = logger;
        }

        #region Fee Structure Management

        /// <summary>
        /// Answers 200 with whatever sequence the service returns; an empty sequence still counts
        /// as success and never becomes a 404.
        /// </summary>
        [HttpGet("fees/structure")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<FeeStructureDTO>>>> GetAllFeeStructures()
        {
            try
            {
                var result = await _financeService.GetAllFeeStructuresAsync();
                return Ok(new ApiResponseDTO<IEnumerable<FeeStructureDTO>>
                {
                    Success = true,
                    Data = result,
                    Message = "Fee structures retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                // The exception goes to the log with its full detail, while the client gets only
                // the fixed text below.
                _logger.LogError(ex, "Error getting fee structures");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<FeeStructureDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving fee structures"
                });
            }
        }

        /// <summary>
        /// The route has no :int constraint, so a non-numeric segment still matches this route; the
        /// int parameter then fails to bind and ApiController answers 400 instead of 404.
        /// </summary>
        [HttpGet("fees/structure/{feeStructureId}")]
        public async Task<ActionResult<ApiResponseDTO<FeeStructureDTO>>> GetFeeStructureById(int feeStructureId)
        {
            try
            {
                var result = await _financeService.GetFeeStructureByIdAsync(feeStructureId);
                // The service signals a missing id with null; for example, a request for id 42
                // that finds nothing returns 404 with the message "Fee structure with ID 42 not
                // found".
                if (result == null)
                {
                    return NotFound(new ApiResponseDTO<FeeStructureDTO>
                    {
                        Success = false,
                        Message = $"Fee structure with ID {feeStructureId} not found"
                    });
                }

                return Ok(new ApiResponseDTO<FeeStructureDTO>
                {
                    Success = true,
                    Data = result,
                    Message = "Fee structure retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting fee structure by ID: {FeeStructureId}", feeStructureId);
                return StatusCode(500, new ApiResponseDTO<FeeStructureDTO>
                {
                    Success = false,
                    Message = "An error occurred while retrieving fee structure"
                });
            }
        }

        /// <summary>
        /// Returns IActionResult rather than a typed result, so the success envelope can be typed
        /// as FeeStructureDTO while the failure envelope uses object; creation answers 200, not
        /// 201.
        /// </summary>
        [HttpPost("fees/structure")]
        public async Task<IActionResult> CreateFeeStructure([FromBody] FeeStructureCreateDTO dto)
        {
            try
            {
                var result = await _financeService.CreateFeeStructureAsync(dto);

                return Ok(new ApiResponseDTO<FeeStructureDTO>
                {
                    Success = true,
                    Message = "Fee structure created successfully",
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating fee structure");

                // The failure envelope leaves Data unset, so clients can tell success from failure
                // only by Success and the status code.
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "Failed to create fee structure",
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The id comes from the route and the field values from the body, reusing the create DTO;
        /// the service gets the two separately and returns null when no record matches.
        /// </summary>
        [HttpPut("fees/structure/{feeStructureId}")]
        public async Task<ActionResult<ApiResponseDTO<FeeStructureDTO>>> UpdateFeeStructure(int feeStructureId, [FromBody] FeeStructureCreateDTO dto)
        {
            try
            {
                var result = await _financeService.UpdateFeeStructureAsync(feeStructureId, dto);
                if (result == null)
                {
                    return NotFound(new ApiResponseDTO<FeeStructureDTO>
                    {
                        Success = false,
                        Message = $"Fee structure with ID {feeStructureId} not found"
                    });
                }

                return Ok(new ApiResponseDTO<FeeStructureDTO>
                {
                    Success = true,
                    Data = result,
                    Message = "Fee structure updated successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating fee structure: {FeeStructureId}", feeStructureId);
                return StatusCode(500, new ApiResponseDTO<FeeStructureDTO>
                {
                    Success = false,
                    Message = "An error occurred while updating fee structure"
                });
            }
        }

        /// <summary>
        /// The service's bool becomes both Success and Data, so a failed delete still answers 200
        /// with "Failed to delete fee structure"; callers have to check Success instead of relying
        /// on the status code.
        /// </summary>
        [HttpDelete("fees/structure/{feeStructureId}")]
        public async Task<ActionResult<ApiResponseDTO<bool>>> DeleteFeeStructure(int feeStructureId)
        {
            try
            {
                var result = await _financeService.DeleteFeeStructureAsync(feeStructureId);
                return Ok(new ApiResponseDTO<bool>
                {
                    Success = result,
                    Data = result,
                    Message = result ? "Fee structure deleted successfully" : "Failed to delete fee structure"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting fee structure: {FeeStructureId}", feeStructureId);
                return StatusCode(500, new ApiResponseDTO<bool>
                {
                    Success = false,
                    Message = "An error occurred while deleting fee structure"
                });
            }
        }
        #endregion

        /// <summary>
        /// The signature declares IEnumerable, but the envelope holds a List, which ASP.NET accepts
        /// because Ok takes any object.
        /// </summary>
        [HttpGet("fee-types")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<FeeTypeDTO>>>> GetAllFeeTypes()
        {
            try
            {
                var result = await _financeService.GetAllFeeTypesAsync();

                // Calling ToList inside the try runs any deferred enumeration here, so errors
                // raised while reading the sequence still reach the catch below.
                return Ok(new ApiResponseDTO<List<FeeTypeDTO>>
                {
                    Success = true,
                    Message = "Fee types loaded successfully",
                    Data = result.ToList(),
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading fee types");

                // Unlike the fee structure actions, this failure reply puts the exception's own
                // message into Message instead of a fixed text.
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = ex.Message,
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The same FeeTypeDTO shape serves as both create input and response, and the service
        /// returns the saved record.
        /// </summary>
        [HttpPost("fee-types")]
        public async Task<IActionResult> CreateFeeType([FromBody] FeeTypeDTO dto)
        {
            try
            {
                var result = await _financeService.CreateFeeTypeAsync(dto);

                return Ok(new ApiResponseDTO<FeeTypeDTO>
                {
                    Success = true,
                    Message = "Fee type created successfully",
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating fee type");

                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "Failed to create fee type",
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The :int constraint makes a non-numeric segment fail route matching, which gives 404
        /// instead of the 400 a binding failure would cause.
        /// </summary>
        [HttpPut("fee-types/{feeTypeId:int}")]
        public async Task<IActionResult> UpdateFeeType(int feeTypeId, [FromBody] FeeTypeDTO dto)
        {
            try
            {
                // The route id replaces whatever FeeTypeId the body carried, so the URL decides
                // which record changes; for example, PUT fee-types/7 with a body FeeTypeId of 3
                // updates record 7.
                dto.FeeTypeId = feeTypeId;

                // The result goes into Data with no null check, so a null from the service still
                // answers 200 with Success true.
                var result = await _financeService.UpdateFeeTypeAsync(dto);

                return Ok(new ApiResponseDTO<FeeTypeDTO>
                {
                    Success = true,
                    Message = "Fee type updated successfully",
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating fee type");
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "Failed to update fee type",
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// A false result is reported as "Fee type not found" with status 200, which assumes false
        /// from the service means the id was absent.
        /// </summary>
        [HttpDelete("fee-types/{feeTypeId:int}")]
        public async Task<IActionResult> DeleteFeeType(int feeTypeId)
        {
            try
            {
                var result = await _financeService.DeleteFeeTypeAsync(feeTypeId);

                return Ok(new ApiResponseDTO<bool>
                {
                    Success = result,
                    Message = result ? "Fee type deleted successfully" : "Fee type not found",
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting fee type");
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "Failed to delete fee type",
                    Timestamp = DateTime.UtcNow
                });
            }
        }
        #region Legacy Student Fee Methods

        /// <summary>
        /// The optional filters arrive as null when omitted, and status defaults to "Active" when
        /// the query string leaves it out.
        /// </summary>
        [HttpGet("student-fee-ledger")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentFeeLedgerDTO>>>> GetStudentFeeLedger(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? section = null,
            [FromQuery] string? paymentCode = null,
            [FromQuery] string? searchTerm = null,
            [FromQuery] string status = "Active")
        {
            // The arguments are passed by position, and several are strings of the same type, so
            // swapping two here would still compile but filter on the wrong fields; the order must
            // match the service signature.
            var result = await _financeService.GetStudentFeeLedgerAsync(
                academicYear,
                term,
                className,
                section,
                paymentCode,
                searchTerm,
                status);

            return Ok(new ApiResponseDTO<IEnumerable<StudentFeeLedgerDTO>>
            {
                Success = true,
                Data = result,
                Message = "Student fee ledger loaded successfully",
                Timestamp = DateTime.UtcNow
            });
        }

        /// <summary>
        /// studentTermId stays null when absent and goes to the service unchanged together with the
        /// class filters.
        /// </summary>
        [HttpGet("student-fee-charges")]
        public async Task<IActionResult> GetStudentFeeCharges(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? section = null,
            [FromQuery] int? studentTermId = null)
        {
            var result = await _financeService.GetStudentFeeChargesAsync(
                academicYear,
                term,
                className,
                section,
                studentTermId);

            // No catch wraps this action, so any service exception leaves the method before an
            // envelope is built.
            return Ok(new ApiResponseDTO<IEnumerable<StudentFeeChargeDTO>>
            {
                Success = true,
                Message = "Student fee charges loaded successfully.",
                Data = result,
                Timestamp = DateTime.UtcNow
            });
        }

        /// <summary>
        /// The year, term and student number all go straight to the service; nothing here checks
        /// them for blank values.
        /// </summary>
        [HttpGet("student-payments")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentPaymentLineDTO>>>> GetStudentPayments(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string studentNumber)
        {
            var result = await _financeService.GetStudentPaymentsAsync(academicYear, term, studentNumber);

            return Ok(new ApiResponseDTO<IEnumerable<StudentPaymentLineDTO>>
            {
                Success = true,
                Data = result,
                Message = "Student payments loaded successfully",
                Timestamp = DateTime.UtcNow
            });
        }

        /// <summary>
        /// A business failure and an exception are reported differently: a failure the service
        /// reports comes back as 200 with Success false and the service's ErrorMessage, while a
        /// thrown exception becomes 500.
        /// </summary>
        [HttpPost("process-payment")]
        public async Task<IActionResult> ProcessPayment([FromBody] PaymentRequestDTO dto)
        {
            try
            {
                var result = await _financeService.ProcessPaymentAsync(dto);

                // On success the fixed text replaces ErrorMessage, and the full PaymentResult is
                // returned as Data in both cases so clients can read its other fields.
                return Ok(new ApiResponseDTO<PaymentResult>
                {
                    Success = result.Success,
                    Message = result.Success ? "Payment processed successfully" : result.ErrorMessage,
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing payment");

                // The exception text goes back to the client as Message, just as for the fee type
                // list.
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = ex.Message,
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// studentNumber is a string route segment with no constraint, so any non-empty segment
        /// matches and goes to the service as it is.
        /// </summary>
        [HttpGet("student/{studentNumber}/fees")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentFeeDTO>>>> GetStudentFees(string studentNumber)
        {
            try
            {
                var result = await _financeService.GetStudentFeesAsync(studentNumber);
                return Ok(new ApiResponseDTO<IEnumerable<StudentFeeDTO>>
                {
                    Success = true,
                    Data = result,
                    Message = $"Fees for student {studentNumber} retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting student fees");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<StudentFeeDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving student fees"
                });
            }
        }

        /// <summary>
        /// As with deletes, the bool result fills both Success and Data, and a false result still
        /// answers 200.
        /// </summary>
        [HttpPost("fees/generate")]
        public async Task<ActionResult<ApiResponseDTO<bool>>> GenerateStudentFees([FromBody] GenerateStudentFeesDTO dto)
        {
            try
            {
                var result = await _financeService.GenerateStudentFeesAsync(dto);
                return Ok(new ApiResponseDTO<bool>
                {
                    Success = result,
                    Data = result,
                    Message = result ? "Student fees generated successfully" : "Failed to generate student fees"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating student fees");
                return StatusCode(500, new ApiResponseDTO<bool>
                {
                    Success = false,
                    Message = "An error occurred while generating student fees"
                });
            }
        }

        #endregion
        /// <summary>
        /// top defaults to 10 and goes to the service unchanged; this action checks no range. It
        /// returns an anonymous object with lower-case property names instead of ApiResponseDTO.
        /// </summary>
        [HttpGet("latest-payments")]
        public async Task<IActionResult> GetLatestPayments([FromQuery] int top = 10)
        {
            var payments = await _financeService.GetLatestPaymentsAsync(top);

            return Ok(new
            {
                success = true,
                message = "Latest payments loaded successfully.",
                data = payments,
                timestamp = DateTime.UtcNow
            });
        }

        [HttpGet("receipt-by-number")]
        public async Task<IActionResult> GetReceiptByNumber([FromQuery] string receiptNumber)
        {
            // Null, empty or whitespace-only receipt numbers get 400 here and never reach the
            // service.
            if (string.IsNullOrWhiteSpace(receiptNumber))
            {
                return BadRequest(new ApiResponseDTO<ReceiptDTO?>
                {
                    Success = false,
                    Message = "Receipt number is required."
                });
            }

            var receipt = await _financeService.GetReceiptByNumberAsync(receiptNumber);

            // A null from the service means no receipt matched, which becomes 404.
            if (receipt == null)
            {
                return NotFound(new ApiResponseDTO<ReceiptDTO?>
                {
                    Success = false,
                    Message = "Receipt not found."
                });
            }

            return Ok(new ApiResponseDTO<ReceiptDTO?>
            {
                Success = true,
                Message = "Receipt loaded successfully.",
                Data = receipt
            });
        }

        /// <summary>
        /// The year and term go straight to the service with no check here, and the summary comes
        /// back as a single DTO.
        /// </summary>
        [HttpGet("summary")]
        public async Task<ActionResult<ApiResponseDTO<FinanceSummaryDTO>>> GetFinanceSummary(
            [FromQuery] string academicYear,
            [FromQuery] string term)
        {
            try
            {
                var result = await _financeService.GetFinanceSummaryAsync(academicYear, term);
                return Ok(new ApiResponseDTO<FinanceSummaryDTO>
                {
                    Success = true,
                    Data = result,
                    Message = "Finance summary retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting finance summary");
                return StatusCode(500, new ApiResponseDTO<FinanceSummaryDTO>
                {
                    Success = false,
                    Message = "An error occurred while retrieving finance summary"
                });
            }
        }

        /// <summary>
        /// The result has no null check, so a null from the service comes back as 200 with Success
        /// true and no Data.
        /// </summary>
        [HttpGet("student/{studentNumber}/balance")]
        public async Task<ActionResult<ApiResponseDTO<StudentBalanceDTO>>> GetStudentBalance(string studentNumber)
        {
            try
            {
                var result = await _financeService.GetStudentBalanceAsync(studentNumber);
                return Ok(new ApiResponseDTO<StudentBalanceDTO>
                {
                    Success = true,
                    Data = result,
                    Message = "Student balance retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting student balance");
                return StatusCode(500, new ApiResponseDTO<StudentBalanceDTO>
                {
                    Success = false,
                    Message = "An error occurred while retrieving student balance"
                });
            }
        }
        #region Previous Term Balances

        /// <summary>
        /// These parameters have no binding attributes, so ApiController binds them from the query
        /// string because they are simple types; status and searchTerm may be absent and arrive as
        /// null.
        /// </summary>
        [HttpGet("previous-term-balances")]
        public async Task<IActionResult> GetPreviousTermBalances(string academicYear, string fromTerm, string toTerm, string className, string? status = null, string? searchTerm = null)
        {
            var result = await _financeService.GetPreviousTermBalancesAsync(
                                    academicYear,
                                    fromTerm,
                                    toTerm,
                                    className,
                                    status,
                                    searchTerm);

            return Ok(new
            {
                success = true,
                message = "Previous term balances loaded.",
                data = result,
                timestamp = DateTime.UtcNow
            });
        }
        /// <summary>
        /// The service call returns nothing, so success here only means the awaited call finished
        /// without throwing; no data comes back.
        /// </summary>
        [HttpPost("previous-term-balance-action")]
        public async Task<IActionResult> SavePreviousTermBalanceAction([FromBody] PreviousTermBalanceActionRequestDto request)
        {
            await _financeService.SavePreviousTermBalanceActionAsync(request);

            return Ok(new
            {
                success = true,
                message = "Previous term balance action saved successfully.",
                timestamp = DateTime.UtcNow
            });
        }
        [HttpPost("previous-term-balances/post-to-new-term")]
        public async Task<IActionResult> PostPreviousTermBalancesToNewTerm([FromBody] PostPreviousTermBalancesRequestDTO dto)
        {
            // The service's bool becomes both Success and Data in the envelope below.
            var result = await _financeService.PostPreviousTermBalancesToNewTermAsync(dto);

            return Ok(new ApiResponseDTO<bool>
            {
                Success = result,
                Message = "Previous balances posted to new term successfully.",
                Data = result,
                Timestamp = DateTime.UtcNow
            });
        }
        #endregion

        #region Discounts

        [HttpPost("student-fee-discount")]
        public async Task<IActionResult> SaveStudentFeeDiscount(
            [FromBody] StudentFeeDiscountRequestDTO dto)
        {
            // Amounts of zero or below are rejected before the service runs; for example, 0 or -50
            // get 400 with Data false, while 0.01 passes through.
            if (dto.Amount <= 0)
            {
                return BadRequest(new ApiResponseDTO<bool>
                {
                    Success = false,
                    Message = "Discount amount must be greater than zero.",
                    Data = false,
                    Timestamp = DateTime.UtcNow
                });
            }

            // Success and Data both mirror the service's bool result.
            var result = await _financeService.SaveStudentFeeDiscountAsync(dto);

            return Ok(new ApiResponseDTO<bool>
            {
                Success = result,
                Message = "Student discount saved successfully.",
                Data = result,
                Timestamp = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Filters and the "Active" default for status work as in the fee ledger, with no payment
        /// code filter here; unlike the fee ledger, this action catches exceptions.
        /// </summary>
        [HttpGet("student-discount-ledger")]
        public async Task<IActionResult> GetStudentDiscountLedger(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? section = null,
            [FromQuery] string? searchTerm = null,
            [FromQuery] string status = "Active")
        {
            try
            {
                var result = await _financeService.GetStudentDiscountLedgerAsync(
                    academicYear,
                    term,
                    className,
                    section,
                    searchTerm,
                    status);

                return Ok(new ApiResponseDTO<IEnumerable<StudentDiscountLedgerDTO>>
                {
                    Success = true,
                    Message = "Student discount ledger loaded successfully.",
                    Data = result,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading student discount ledger");

                // The failure reply returns ex.Message to the client, as in the other catch blocks
                // that use the exception text.
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = ex.Message,
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        #endregion
    }
}
