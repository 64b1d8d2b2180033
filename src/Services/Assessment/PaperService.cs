/*
 * Translates subject paper and paper component requests between DTOs and entity models around a
 * single repository, which does all storage. Create and update build a fresh entity from the
 * incoming DTO and the caller's username, hand it to the repository, and map whatever entity comes
 * back, so ids and dates in the response come from the repository's result rather than the
 * request. Reads map repository results through the two static mappers, and a subject paper's
 * loaded components are mapped with the component mapper. Successful writes are logged; a null
 * update result or a false delete result passes straight through unlogged.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.Models.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment;

/// <summary>
/// Service for managing subject papers (AsstSubjectPaper) and paper components (AsstPaperComponent).
/// </summary>
public class PaperService : IPaperService
{
    private readonly IPaperRepository _paperRepository;
    private readonly ILogger<PaperService> _logger;

    public PaperService(IPaperRepository paperRepository, ILogger<PaperService> logger)
    {
        _paperRepository = paperRepository;
        _logger = logger;
    }

    public async Task<IEnumerable<SubjectPaperDTO>> GetAllSubjectPapersAsync()
    {
        var papers = await _paperRepository.GetAllSubjectPapersAsync();
        // Select is deferred, so the mapping runs only when the caller enumerates the sequence,
        // and runs again on every enumeration.
        return papers.Select(MapToSubjectPaperDTO);
    }

    public async Task<IEnumerable<SubjectPaperDTO>> GetSubjectPapersAsync(string? subjectCode = null)
    {
        // A null subjectCode is forwarded unchanged; what null means for the query is left to the
        // repository.
        var papers = await _paperRepository.GetSubjectPapersAsync(subjectCode: subjectCode);
        return papers.Select(MapToSubjectPaperDTO);
    }

    public async Task<SubjectPaperDTO?> GetSubjectPaperByIdAsync(int paperId)
    {
        var paper = await _paperRepository.GetSubjectPaperByIdAsync(paperId);
        // A missing paper comes back as null rather than as an exception.
        return paper != null ? MapToSubjectPaperDTO(paper) : null;
    }

    public async Task<SubjectPaperDTO> CreateSubjectPaperAsync(SubjectPaperCreateDTO dto, string? username = null)
    {
        // PaperId, CreatedDate and ModifiedDate are not set here; the response reads them from the
        // entity the repository returns.
        var paper = new AsstSubjectPaper
        {
            SubjectCode = dto.SubjectCode,
            PaperName = dto.PaperName,
            PaperOrder = dto.PaperOrder,
            IsActive = dto.IsActive,
            Username = username
        };

        var created = await _paperRepository.CreateSubjectPaperAsync(paper);
        _logger.LogInformation("Created subject paper {PaperName} for subject {SubjectCode}", created.PaperName, created.SubjectCode);

        return MapToSubjectPaperDTO(created);
    }

    public async Task<SubjectPaperDTO?> UpdateSubjectPaperAsync(int paperId, SubjectPaperCreateDTO dto, string? username = null)
    {
        // The entity carries only the new values; the row to change is named solely by paperId,
        // which is passed to the repository separately.
        var paper = new AsstSubjectPaper
        {
            SubjectCode = dto.SubjectCode,
            PaperName = dto.PaperName,
            PaperOrder = dto.PaperOrder,
            IsActive = dto.IsActive,
            Username = username
        };

        var updated = await _paperRepository.UpdateSubjectPaperAsync(paperId, paper);
        // A null from the repository is returned as null without logging, so the caller can tell
        // it apart from a successful update.
        if (updated == null)
        {
            return null;
        }

        _logger.LogInformation("Updated subject paper {PaperId}", paperId);
        return MapToSubjectPaperDTO(updated);
    }

    public async Task<bool> DeleteSubjectPaperAsync(int paperId)
    {
        var deleted = await _paperRepository.DeleteSubjectPaperAsync(paperId);
        // Only a true result is logged; false is returned without a log entry.
        if (deleted)
        {
            _logger.LogInformation("Deleted subject paper {PaperId}", paperId);
        }
        return deleted;
    }

    public async Task<IEnumerable<PaperComponentDTO>> GetAllPaperComponentsAsync()
    {
        var components = await _paperRepository.GetAllPaperComponentsAsync();
        return components.Select(MapToPaperComponentDTO);
    }

    public async Task<IEnumerable<PaperComponentDTO>> GetPaperComponentsAsync(int? paperId = null, string? subjectCode = null)
    {
        // Both filters are optional and are forwarded together, for example (5, null) or (null, a
        // subject code); how they combine is left to the repository.
        var components = await _paperRepository.GetPaperComponentsAsync(paperId, subjectCode);
        return components.Select(MapToPaperComponentDTO);
    }

    public async Task<PaperComponentDTO?> GetPaperComponentByIdAsync(int componentId)
    {
        var component = await _paperRepository.GetPaperComponentByIdAsync(componentId);
        return component != null ? MapToPaperComponentDTO(component) : null;
    }

    public async Task<PaperComponentDTO> CreatePaperComponentAsync(PaperComponentCreateDTO dto, string? username = null)
    {
        // Username comes from the caller, not from the DTO, on both create and update.
        var component = new AsstPaperComponent
        {
            PaperId = dto.PaperId,
            ComponentCode = dto.ComponentCode,
            MaxScore = dto.MaxScore,
            IsActive = dto.IsActive,
            Username = username
        };

        var created = await _paperRepository.CreatePaperComponentAsync(component);
        _logger.LogInformation("Created paper component {ComponentCode} for paper {PaperId}", created.ComponentCode, created.PaperId);

        return MapToPaperComponentDTO(created);
    }

    public async Task<PaperComponentDTO?> UpdatePaperComponentAsync(int componentId, PaperComponentCreateDTO dto, string? username = null)
    {
        var component = new AsstPaperComponent
        {
            PaperId = dto.PaperId,
            ComponentCode = dto.ComponentCode,
            MaxScore = dto.MaxScore,
            IsActive = dto.IsActive,
            Username = username
        };

        // As with papers, a null result skips logging and is returned as null.
        var updated = await _paperRepository.UpdatePaperComponentAsync(componentId, component);
        if (updated == null)
        {
            return null;
        }

        _logger.LogInformation("Updated paper component {ComponentId}", componentId);
        return MapToPaperComponentDTO(updated);
    }

    public async Task<bool> DeletePaperComponentAsync(int componentId)
    {
        var deleted = await _paperRepository.DeletePaperComponentAsync(componentId);
        if (deleted)
        {
            // Only a true result is logged.
            _logger.LogInformation("Deleted paper component {ComponentId}", componentId);
        }
        return deleted;
    }

    private static SubjectPaperDTO MapToSubjectPaperDTO(AsstSubjectPaper paper)
    {
        var dto = new SubjectPaperDTO
        {
            PaperId = paper.PaperId,
            SubjectCode = paper.SubjectCode,
            PaperName = paper.PaperName,
            PaperOrder = paper.PaperOrder,
            IsActive = paper.IsActive,
            CreatedDate = paper.CreatedDate,
            ModifiedDate = paper.ModifiedDate,
            Username = paper.Username
        };

        // Include paper components if loaded
        if (paper.PaperComponents != null && paper.PaperComponents.Any())
        {
            // A null collection and an empty one both leave PaperComponents at the DTO's own
            // default, so callers see no difference between them; ToList makes this nested list
            // eager, unlike the deferred top-level Select calls.
            dto.PaperComponents = paper.PaperComponents.Select(MapToPaperComponentDTO).ToList();
        }

        return dto;
    }

    /// <summary>
    /// Copies every field one to one, including Username and both dates, with no lookups; it is
    /// also used for each nested component of a paper.
    /// </summary>
    private static PaperComponentDTO MapToPaperComponentDTO(AsstPaperComponent component)
    {
        return new PaperComponentDTO
        {
            ComponentId = component.ComponentId,
            PaperId = component.PaperId,
            ComponentCode = component.ComponentCode,
            MaxScore = component.MaxScore,
            IsActive = component.IsActive,
            CreatedDate = component.CreatedDate,
            ModifiedDate = component.ModifiedDate,
            Username = component.Username
        };
    }
}
