/*
 * Validates and normalises assessment configuration input, then hands it to
 * IAssessmentConfigurationRepository, which does all the storage. Saving a configuration first
 * rejects a blank academic year, term, class or subject, trims and upper-cases all four in place,
 * upserts the record and logs the saved identifiers. Paper and component saves require positive
 * parent ids and reset a non-positive order to 1. Component saves also check the component type
 * and the mark and weight ranges, and apply the entry rules for each type. Copies validate the
 * source id and the target names, and normalise the targets. Reads, deletes and status changes go
 * to the repository unchanged.
 */
using Microsoft.Extensions.Logging;
using LanvoVik.DTOs.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment;

public class AssessmentConfigurationService : IAssessmentConfigurationService
{
    /// <summary>
    /// The only dependency besides the logger; this class never stores data itself.
    /// </summary>
    private readonly IAssessmentConfigurationRepository _repository;
    private readonly ILogger<AssessmentConfigurationService> _logger;

    public AssessmentConfigurationService(
        IAssessmentConfigurationRepository repository,
        ILogger<AssessmentConfigurationService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    /// <summary>
    /// Unlike the save paths, the four keys are forwarded without trimming or upper-casing.
    /// </summary>
    public Task<AssessmentStructureDTO> GetStructureAsync(
        string academicYear,
        string term,
        string className,
        string subjectCode)
    {
        return _repository.GetStructureAsync(
            academicYear,
            term,
            className,
            subjectCode);
    }

    public async Task<AssessmentConfigurationDTO> SaveConfigurationAsync(
        AssessmentConfigurationSaveDTO dto,
        string username)
    {
        // Validation mutates dto in place, so the repository receives the normalised keys, e.g. "
        // term 1 " arrives as "TERM 1". Because this method is async, a failed check surfaces as a
        // faulted task.
        ValidateConfiguration(dto);

        var result = await _repository.UpsertConfigurationAsync(
            dto,
            username);

        // Logs the values the repository returned, not the input dto.
        _logger.LogInformation(
            "Saved assessment configuration {ConfigurationId} for {Year} {Term} {Class} {Subject}",
            result.AssessmentConfigurationId,
            result.AcademicYear,
            result.Term,
            result.ClassName,
            result.SubjectCode);

        return result;
    }

    public async Task<AssessmentConfigurationPaperDTO> SavePaperAsync(
        AssessmentConfigurationPaperSaveDTO dto,
        string username)
    {
        // Zero and negative ids are rejected before any repository call.
        if (dto.AssessmentConfigurationId <= 0)
        {
            throw new ArgumentException("Assessment configuration is required.");
        }

        if (dto.PaperId <= 0)
        {
            throw new ArgumentException("Paper is required.");
        }

        // A non-positive order is corrected to 1 instead of rejected, e.g. 0 or -3 becomes 1;
        // duplicate orders are not checked here.
        if (dto.DisplayOrder <= 0)
        {
            dto.DisplayOrder = 1;
        }

        return await _repository.UpsertPaperAsync(
            dto,
            username);
    }

    public async Task<AssessmentConfigurationComponentDTO> SaveComponentAsync(
        AssessmentConfigurationComponentSaveDTO dto,
        string username)
    {
        if (dto.ConfigurationPaperId <= 0)
        {
            throw new ArgumentException("Configuration paper is required.");
        }

        // The code is normalised like the configuration keys, e.g. " ca1 " becomes "CA1".
        dto.ComponentCode = dto.ComponentCode
            .Trim()
            .ToUpperInvariant();

        // This step must follow the code normalisation: with code " ca1 " and a blank name, the
        // name becomes "CA1".
        dto.ComponentName = string.IsNullOrWhiteSpace(dto.ComponentName)
            ? dto.ComponentCode
            : dto.ComponentName.Trim();

        dto.ComponentType = dto.ComponentType
            .Trim()
            .ToUpperInvariant();

        // The type is upper-cased before this exact-match check, so " result " is accepted as
        // "RESULT".
        var allowedTypes = new[]
        {
            "ASSESSMENT",
            "CALCULATED",
            "RESULT"
        };

        if (!allowedTypes.Contains(dto.ComponentType))
        {
            throw new ArgumentException("Invalid component type.");
        }

        if (dto.ComponentOrder <= 0)
        {
            dto.ComponentOrder = 1;
        }

        // A missing MaxScore passes here and only a negative one fails; zero can still fail the
        // mark-entry check below.
        if (dto.MaxScore.HasValue && dto.MaxScore.Value < 0)
        {
            throw new ArgumentException("Maximum mark cannot be negative.");
        }

        // Both bounds are inclusive, so 0 and 100 pass and 101 fails; a null weight skips the
        // check.
        if (dto.WeightPercentage.HasValue
            && (dto.WeightPercentage.Value < 0 || dto.WeightPercentage.Value > 100))
        {
            throw new ArgumentException("Weight percentage must be between 0 and 100.");
        }

        // For CALCULATED and RESULT, AllowMarkEntry is forced off whatever the caller sent, so no
        // MaxScore is demanded for them.
        if (dto.ComponentType is "CALCULATED" or "RESULT")
        {
            dto.AllowMarkEntry = false;
            dto.IsCalculated = true;
        }
        else
        {
            dto.IsCalculated = false;

            // An ASSESSMENT component open for entry needs a MaxScore above zero; e.g. MaxScore 0
            // passes the negative check but fails here. With entry off, a missing MaxScore is
            // accepted.
            if (dto.AllowMarkEntry
                && (!dto.MaxScore.HasValue || dto.MaxScore.Value <= 0))
            {
                throw new ArgumentException(
                    "Maximum mark is required for mark entry components.");
            }
        }

        return await _repository.UpsertComponentAsync(
            dto,
            username);
    }
    
    /// <summary>
    /// Unlike the save methods, no id check is done before the repository call.
    /// </summary>
    public Task<AssessmentConfigurationDeleteResultDTO> DeleteComponentAsync(
    int configurationComponentId)
    {
        return _repository.DeleteComponentAsync(
            configurationComponentId);
    }

    public Task<AssessmentConfigurationDeleteResultDTO> DeletePaperAsync(
        int configurationPaperId)
    {
        return _repository.DeletePaperAsync(
            configurationPaperId);
    }

    public Task<AssessmentConfigurationDTO> SetStatusAsync(
        int assessmentConfigurationId,
        bool isActive,
        string username)
    {
        return _repository.SetStatusAsync(
            assessmentConfigurationId,
            isActive,
            username);
    }

    /// <summary>
    /// Checks that the copy target is fully named; as when saving a configuration, the target
    /// fields are trimmed and upper-cased before reaching the repository.
    /// </summary>
    public Task<AssessmentConfigurationDTO> CopyAsync(
    AssessmentConfigurationCopyDTO dto,
    string username)
{
    // Checks run in this order and the first failure is reported. Because the method is not async,
    // these exceptions are thrown straight to the caller instead of inside a task.
    if (dto.SourceAssessmentConfigurationId <= 0)
    {
        throw new ArgumentException(
            "Source configuration is required.");
    }

    if (string.IsNullOrWhiteSpace(dto.TargetAcademicYear))
    {
        throw new ArgumentException(
            "Target academic year is required.");
    }

    if (string.IsNullOrWhiteSpace(dto.TargetTerm))
    {
        throw new ArgumentException(
            "Target term is required.");
    }

    if (string.IsNullOrWhiteSpace(dto.TargetClassName))
    {
        throw new ArgumentException(
            "Target class is required.");
    }

    // Normalisation happens only after all four checks pass, so a rejected dto is left unchanged.
    dto.TargetAcademicYear = dto.TargetAcademicYear.Trim().ToUpperInvariant();
    dto.TargetTerm = dto.TargetTerm.Trim().ToUpperInvariant();
    dto.TargetClassName = dto.TargetClassName.Trim().ToUpperInvariant();

    return _repository.CopyAsync(
        dto,
        username);
}

    /// <summary>
    /// Whitespace-only values count as missing. Trimming runs only after all four checks succeed,
    /// so a failed call leaves the dto as given.
    /// </summary>
    private static void ValidateConfiguration(
        AssessmentConfigurationSaveDTO dto)
    {
        if (string.IsNullOrWhiteSpace(dto.AcademicYear))
        {
            throw new ArgumentException("Academic year is required.");
        }

        if (string.IsNullOrWhiteSpace(dto.Term))
        {
            throw new ArgumentException("Term is required.");
        }

        if (string.IsNullOrWhiteSpace(dto.ClassName))
        {
            throw new ArgumentException("Class is required.");
        }

        if (string.IsNullOrWhiteSpace(dto.SubjectCode))
        {
            throw new ArgumentException("Subject is required.");
        }

        dto.AcademicYear = dto.AcademicYear
            .Trim()
            .ToUpperInvariant();

        dto.Term = dto.Term
            .Trim()
            .ToUpperInvariant();

        dto.ClassName = dto.ClassName
            .Trim()
            .ToUpperInvariant();

        dto.SubjectCode = dto.SubjectCode
            .Trim()
            .ToUpperInvariant();
    }
}
