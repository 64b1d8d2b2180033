/*
 * Exposes subject lookups, create, update and delete over one repository, converting AsstSubject
 * entities to SubjectDTO through a single three-field mapper. Writes build an entity from the
 * incoming DTO and then map the entity the repository returns, so the SubjectId in the response
 * reflects stored data. Successful create, update and delete calls are logged, while a missing
 * subject shows up as null or false. List results are mapped lazily, when the caller enumerates
 * them.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.Models.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment;

/// <summary>
/// Service for managing subjects (AsstSubject).
/// </summary>
public class SubjectService : ISubjectService
{
    private readonly ISubjectRepository _subjectRepository;
    private readonly ILogger<SubjectService> _logger;

    public SubjectService(ISubjectRepository subjectRepository, ILogger<SubjectService> logger)
    {
        _subjectRepository = subjectRepository;
        _logger = logger;
    }

    public async Task<IEnumerable<SubjectDTO>> GetAllSubjectsAsync()
    {
        var subjects = await _subjectRepository.GetAllSubjectsAsync();
        // Select is deferred, so each enumeration by the caller maps the repository results again.
        return subjects.Select(MapToDTO);
    }

    public async Task<SubjectDTO?> GetSubjectByIdAsync(int subjectId)
    {
        var subject = await _subjectRepository.GetSubjectByIdAsync(subjectId);
        // A subject that is not found yields null; the same pattern applies to the lookup by code.
        return subject != null ? MapToDTO(subject) : null;
    }

    public async Task<SubjectDTO?> GetSubjectByCodeAsync(string subjectCode)
    {
        var subject = await _subjectRepository.GetSubjectByCodeAsync(subjectCode);
        return subject != null ? MapToDTO(subject) : null;
    }

    public async Task<SubjectDTO> CreateSubjectAsync(SubjectCreateDTO dto)
    {
        // SubjectId is left unset on create; the response takes it from the entity the repository
        // returns.
        var subject = new AsstSubject
        {
            SubjectCode = dto.SubjectCode,
            SubjectName = dto.SubjectName
        };

        var created = await _subjectRepository.CreateSubjectAsync(subject);
        _logger.LogInformation("Created subject {SubjectCode}", created.SubjectCode);

        return MapToDTO(created);
    }

    public async Task<SubjectDTO?> UpdateSubjectAsync(int subjectId, SubjectCreateDTO dto)
    {
        // SubjectId is copied from the argument into the entity and is also passed alongside it,
        // so the entity and the key agree.
        var subject = new AsstSubject
        {
            SubjectId = subjectId,
            SubjectCode = dto.SubjectCode,
            SubjectName = dto.SubjectName
        };

        var updated = await _subjectRepository.UpdateSubjectAsync(subjectId, subject);
        // A null result returns null with no log entry.
        if (updated == null)
        {
            return null;
        }

        _logger.LogInformation("Updated subject {SubjectId}", subjectId);
        return MapToDTO(updated);
    }

    public async Task<bool> DeleteSubjectAsync(int subjectId)
    {
        var deleted = await _subjectRepository.DeleteSubjectAsync(subjectId);
        // Only successful deletes are logged.
        if (deleted)
        {
            _logger.LogInformation("Deleted subject {SubjectId}", subjectId);
        }
        return deleted;
    }

    public async Task<IEnumerable<SubjectDTO>> GetCompulsorySubjectsAsync()
    {
        var subjects = await _subjectRepository.GetCompulsorySubjectsAsync();
        return subjects.Select(MapToDTO);
    }

    public async Task<IEnumerable<SubjectDTO>> GetOptionalSubjectsAsync(string? studentNumber = null, string? academicYear = null, string? term = null, string? className = null, string? stream = null)
    {
        var subjects = await _subjectRepository.GetOptionalSubjectsAsync();
        return subjects.Select(MapToDTO);
    }

    public async Task<IEnumerable<SubjectDTO>> GetSubjectsByClassAsync(string className)
    {
        var subjects = await _subjectRepository.GetSubjectsByClassAsync(className);
        return subjects.Select(MapToDTO);
    }

    /// <summary>
    /// Only id, code and name are copied, so any other data the entity holds does not reach the
    /// DTO.
    /// </summary>
    private static SubjectDTO MapToDTO(AsstSubject subject)
    {
        return new SubjectDTO
        {
            SubjectId = subject.SubjectId,
            SubjectCode = subject.SubjectCode,
            SubjectName = subject.SubjectName
        };
    }
}
