/*
 * The asynchronous contract for assessment configurations. A structure is read for one academic
 * year, term, class and subject code, and its configuration, papers and components are written one
 * level at a time through upserts. Each upsert and status change also takes the acting username,
 * while deletes take only an id.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IAssessmentConfigurationRepository
    {
        Task<AssessmentStructureDTO> GetStructureAsync(string academicYear, string term, string className, string subjectCode);

        Task<AssessmentConfigurationDTO> UpsertConfigurationAsync(AssessmentConfigurationSaveDTO dto, string username);

        Task<AssessmentConfigurationPaperDTO> UpsertPaperAsync(AssessmentConfigurationPaperSaveDTO dto, string username);

        Task<AssessmentConfigurationComponentDTO> UpsertComponentAsync(AssessmentConfigurationComponentSaveDTO dto, string username);

        /// <summary>
        /// Deletes return a result DTO rather than a bool, so callers read the outcome from that
        /// object.
        /// </summary>
        Task<AssessmentConfigurationDeleteResultDTO> DeleteComponentAsync(int configurationComponentId);

        Task<AssessmentConfigurationDeleteResultDTO> DeletePaperAsync(int configurationPaperId);

        Task<AssessmentConfigurationDTO> SetStatusAsync(int assessmentConfigurationId, bool isActive, string username);

        Task<AssessmentConfigurationDTO> CopyAsync(AssessmentConfigurationCopyDTO dto, string username);
    }
}
