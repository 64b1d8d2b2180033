/*
 * Declares operations on assessment configurations, which the signatures arrange in three levels:
 * a configuration, its papers, and the papers' components. The structure is read by academic year,
 * term, class and subject code. Saves, status changes and copies take the acting username, while
 * deletes take only an id and return a delete-result DTO.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

public interface IAssessmentConfigurationService
{
    Task<AssessmentStructureDTO> GetStructureAsync(string academicYear, string term, string className, string subjectCode);
    Task<AssessmentConfigurationDTO> SaveConfigurationAsync(AssessmentConfigurationSaveDTO dto, string username);
    Task<AssessmentConfigurationPaperDTO> SavePaperAsync(AssessmentConfigurationPaperSaveDTO dto, string username);
    Task<AssessmentConfigurationComponentDTO> SaveComponentAsync(AssessmentConfigurationComponentSaveDTO dto, string username);
    Task<AssessmentConfigurationDeleteResultDTO> DeleteComponentAsync(int configurationComponentId);
    Task<AssessmentConfigurationDeleteResultDTO> DeletePaperAsync(int configurationPaperId);
    Task<AssessmentConfigurationDTO> SetStatusAsync(int assessmentConfigurationId, bool isActive, string username);
    Task<AssessmentConfigurationDTO> CopyAsync(AssessmentConfigurationCopyDTO dto, string username);
}
