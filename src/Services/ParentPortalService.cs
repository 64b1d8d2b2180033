/*
 * Wraps parent-portal repository reads in ApiResponseDTO results for a parent's dashboard,
 * children and per-student records. Each method checks its inputs and calls the repository. A
 * missing result becomes NotFound or Fail, and an exception becomes a logged Fail with a generic
 * message. The attendance, assessment, finance and timetable reads call AuthorizeStudentAsync
 * first and stop with its message if it fails. Otherwise they pass its data, or its StudentTermId,
 * to the repository, so no per-student read runs unless the repository returned an authorization
 * for that parent, student, year and term.
 */
using LanvoVik.DTOs;
using LanvoVik.DTOs.Common;
using LanvoVik.Repositories;

namespace LanvoVik.Services;

public sealed class ParentPortalService : IParentPortalService
{
    /// <summary>
    /// All data access goes through the repository; this class adds validation, result wrapping and
    /// logging.
    /// </summary>
    private readonly IParentPortalRepository _repository;
    private readonly ILogger<ParentPortalService> _logger;

    public ParentPortalService(IParentPortalRepository repository, ILogger<ParentPortalService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<ApiResponseDTO<ParentPortalDashboardDTO>> GetDashboardAsync(int parentId, string? academicYear, string? term)
    {
        try
        {
            // An id of zero or below is rejected before any repository call. academicYear and term
            // may be null here and are passed through as given.
            if (parentId <= 0)
            {
                return ApiResponseDTO<ParentPortalDashboardDTO>.Fail("Invalid parent ID.");
            }

            var dashboard = await _repository.GetDashboardAsync(parentId, academicYear, term);
            // A null dashboard becomes NotFound, which is kept apart from Fail, the result used
            // for bad input or exceptions.
            if (dashboard == null)
            {
                return ApiResponseDTO<ParentPortalDashboardDTO>.NotFound("Parent account was not found or is inactive.");
            }

            return ApiResponseDTO<ParentPortalDashboardDTO>.Ok(dashboard);
        }
        catch (Exception ex)
        {
            // Exception details go only to the log; the caller sees the generic message below.
            _logger.LogError(ex, "Error loading parent portal dashboard for ParentId {ParentId}", parentId);
            return ApiResponseDTO<ParentPortalDashboardDTO>.Fail("Unable to load the parent portal dashboard.");
        }
    }

    public async Task<ApiResponseDTO<List<ParentPortalStudentDTO>>> GetStudentsAsync(int parentId, string? academicYear, string? term)
    {
        try
        {
            if (parentId <= 0)
            {
                return ApiResponseDTO<List<ParentPortalStudentDTO>>.Fail("Invalid parent ID.");
            }

            var students = await _repository.GetStudentsAsync(parentId, academicYear, term);
            // There is no null check on the list, so whatever the repository returns, including an
            // empty list, counts as success.
            return ApiResponseDTO<List<ParentPortalStudentDTO>>.Ok(students);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading parent students for ParentId {ParentId}", parentId);
            return ApiResponseDTO<List<ParentPortalStudentDTO>>.Fail("Unable to load students.");
        }
    }

    /// <summary>
    /// Unlike the dashboard and student list, year and term are required here. The checks run in
    /// order, and blank or whitespace values are rejected with the first failing field's message.
    /// </summary>
    public async Task<ApiResponseDTO<ParentPortalAuthorizationDTO>> AuthorizeStudentAsync(
        int parentId,
        string studentNumber,
        string academicYear,
        string term)
    {
        try
        {
            if (parentId <= 0)
            {
                return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("Invalid parent ID.");
            }

            if (string.IsNullOrWhiteSpace(studentNumber))
            {
                return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("Student number is required.");
            }

            if (string.IsNullOrWhiteSpace(academicYear))
            {
                return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("Academic year is required.");
            }

            if (string.IsNullOrWhiteSpace(term))
            {
                return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("Term is required.");
            }

            var authorization = await _repository.AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
            // No authorization yields Fail rather than NotFound, the same shape a validation error
            // gets.
            if (authorization == null)
            {
                return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("You are not authorized to access this student.");
            }

            return ApiResponseDTO<ParentPortalAuthorizationDTO>.Ok(authorization);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Parent authorization failed. ParentId={ParentId}, StudentNumber={StudentNumber}", parentId, studentNumber);
            return ApiResponseDTO<ParentPortalAuthorizationDTO>.Fail("Student authorization failed.");
        }
    }

    public async Task<ApiResponseDTO<List<ParentPortalAttendanceDTO>>> GetAttendanceAsync(
        int parentId,
        string studentNumber,
        string academicYear,
        string term,
        DateTime? startDate,
        DateTime? endDate)
    {
        // This call catches its own exceptions and returns Fail, so it sits outside the try below.
        var authorization = await AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
        // Data is checked as well as Success because the next step reads StudentTermId from it.
        if (!authorization.Success || authorization.Data == null)
        {
            // The authorization message is forwarded so the caller learns which check failed; the
            // fallback covers a null Message.
            return ApiResponseDTO<List<ParentPortalAttendanceDTO>>.Fail(authorization.Message ?? "Student authorization failed.");
        }

        try
        {
            // startDate and endDate are passed through unchanged.
            var records = await _repository.GetAttendanceAsync(authorization.Data.StudentTermId, startDate, endDate);
            return ApiResponseDTO<List<ParentPortalAttendanceDTO>>.Ok(records);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading parent attendance. ParentId={ParentId}, StudentNumber={StudentNumber}", parentId, studentNumber);
            return ApiResponseDTO<List<ParentPortalAttendanceDTO>>.Fail("Unable to load attendance.");
        }
    }

    public async Task<ApiResponseDTO<List<ParentPortalAssessmentDTO>>> GetAssessmentAsync(
        int parentId,
        string studentNumber,
        string academicYear,
        string term)
    {
        var authorization = await AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
        if (!authorization.Success || authorization.Data == null)
        {
            return ApiResponseDTO<List<ParentPortalAssessmentDTO>>.Fail(authorization.Message ?? "Student authorization failed.");
        }

        try
        {
            var assessments = await _repository.GetAssessmentAsync(authorization.Data.StudentTermId);
            return ApiResponseDTO<List<ParentPortalAssessmentDTO>>.Ok(assessments);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading parent assessment. ParentId={ParentId}, StudentNumber={StudentNumber}", parentId, studentNumber);
            return ApiResponseDTO<List<ParentPortalAssessmentDTO>>.Fail("Unable to load assessment results.");
        }
    }

    public async Task<ApiResponseDTO<ParentPortalFinanceDTO>> GetFinanceAsync(
        int parentId,
        string studentNumber,
        string academicYear,
        string term)
    {
        var authorization = await AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
        if (!authorization.Success || authorization.Data == null)
        {
            return ApiResponseDTO<ParentPortalFinanceDTO>.Fail(authorization.Message ?? "Student authorization failed.");
        }

        try
        {
            // Finance receives the whole authorization object, unlike the other reads, which pass
            // only StudentTermId.
            var finance = await _repository.GetFinanceAsync(authorization.Data);
            // With no summary, charges and payments are never loaded.
            if (finance == null)
            {
                return ApiResponseDTO<ParentPortalFinanceDTO>.NotFound("Finance information was not found.");
            }

            // Charges and payments load one after the other into the summary. An exception in any
            // of the three loads discards the partial result and returns Fail.
            finance.Charges = await _repository.GetFeeChargesAsync(authorization.Data);
            finance.Payments = await _repository.GetPaymentsAsync(authorization.Data);

            return ApiResponseDTO<ParentPortalFinanceDTO>.Ok(finance);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading parent finance. ParentId={ParentId}, StudentNumber={StudentNumber}", parentId, studentNumber);
            return ApiResponseDTO<ParentPortalFinanceDTO>.Fail("Unable to load finance information.");
        }
    }

    public async Task<ApiResponseDTO<List<ParentPortalTimetableDTO>>> GetTimetableAsync(
        int parentId,
        string studentNumber,
        string academicYear,
        string term)
    {
        var authorization = await AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
        if (!authorization.Success || authorization.Data == null)
        {
            return ApiResponseDTO<List<ParentPortalTimetableDTO>>.Fail(authorization.Message ?? "Student authorization failed.");
        }

        try
        {
            var timetable = await _repository.GetTimetableAsync(authorization.Data.StudentTermId);
            return ApiResponseDTO<List<ParentPortalTimetableDTO>>.Ok(timetable);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading parent timetable. ParentId={ParentId}, StudentNumber={StudentNumber}", parentId, studentNumber);
            return ApiResponseDTO<List<ParentPortalTimetableDTO>>.Fail("Unable to load timetable.");
        }
    }
}
