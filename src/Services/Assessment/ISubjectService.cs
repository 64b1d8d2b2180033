/*
 * Declares the subject catalogue: lookups by id or code, create, update and delete, and lists of
 * compulsory, optional or class-specific subjects.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

public interface ISubjectService
{
    Task<IEnumerable<SubjectDTO>> GetAllSubjectsAsync();
    Task<SubjectDTO> GetSubjectByIdAsync(int subjectId);
    Task<SubjectDTO> GetSubjectByCodeAsync(string subjectCode);
    Task<SubjectDTO> CreateSubjectAsync(SubjectCreateDTO dto);
    Task<SubjectDTO> UpdateSubjectAsync(int subjectId, SubjectCreateDTO dto);
    Task<bool> DeleteSubjectAsync(int subjectId);
    Task<IEnumerable<SubjectDTO>> GetCompulsorySubjectsAsync();

    /// <summary>
    /// Every filter defaults to null, so this can be called with no arguments or with any mix of
    /// student, year, term, class and stream.
    /// </summary>
    Task<IEnumerable<SubjectDTO>> GetOptionalSubjectsAsync(
        string? studentNumber = null,
        string? academicYear = null,
        string? term = null,
        string? className = null,
        string? stream = null);

    Task<IEnumerable<SubjectDTO>> GetSubjectsByClassAsync(string className);
}
