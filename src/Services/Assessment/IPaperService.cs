using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

/// <summary>
/// Service interface for Paper and PaperComponent management
/// </summary>
public interface IPaperService
{
    /// <summary>
    /// Get all subject papers
    /// </summary>
    Task<IEnumerable<SubjectPaperDTO>> GetAllSubjectPapersAsync();
    
    /// <summary>
    /// Get subject papers by subject code
    /// </summary>
    Task<IEnumerable<SubjectPaperDTO>> GetSubjectPapersAsync(string? subjectCode = null);
    
    /// <summary>
    /// Get subject paper by ID
    /// </summary>
    Task<SubjectPaperDTO> GetSubjectPaperByIdAsync(int paperId);
    
    /// <summary>
    /// Create new subject paper
    /// </summary>
    Task<SubjectPaperDTO> CreateSubjectPaperAsync(SubjectPaperCreateDTO dto, string? username = null);
    
    /// <summary>
    /// Update existing subject paper
    /// </summary>
    Task<SubjectPaperDTO> UpdateSubjectPaperAsync(int paperId, SubjectPaperCreateDTO dto, string? username = null);
    
    /// <summary>
    /// Delete subject paper
    /// </summary>
    Task<bool> DeleteSubjectPaperAsync(int paperId);
    
    /// <summary>
    /// Get all paper components
    /// </summary>
    Task<IEnumerable<PaperComponentDTO>> GetAllPaperComponentsAsync();

    /// <summary>
    /// Get paper components by paper ID and/or subject code
    /// </summary>
    Task<IEnumerable<PaperComponentDTO>> GetPaperComponentsAsync(int? paperId = null, string? subjectCode = null);

    /// <summary>
    /// Get paper component by ID
    /// </summary>
    Task<PaperComponentDTO> GetPaperComponentByIdAsync(int componentId);

    /// <summary>
    /// Create new paper component
    /// </summary>
    Task<PaperComponentDTO> CreatePaperComponentAsync(PaperComponentCreateDTO dto, string? username = null);

    /// <summary>
    /// Update existing paper component
    /// </summary>
    Task<PaperComponentDTO> UpdatePaperComponentAsync(int componentId, PaperComponentCreateDTO dto, string? username = null);

    /// <summary>
    /// Delete paper component
    /// </summary>
    Task<bool> DeletePaperComponentAsync(int componentId);
}
