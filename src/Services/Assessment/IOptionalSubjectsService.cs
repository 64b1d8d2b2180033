/*
 * Declares how optional subjects are configured per class and term and then assigned to students.
 * Class-level calls take year, term and class, while per-student calls are keyed by an integer
 * studentTermId.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

public interface IOptionalSubjectsService
{
    // Class subjects configuration
    Task<List<ClassSubjectDTO>> GetClassSubjectsAsync(string academicYear, string term, string @class);
    Task<bool> ConfigureClassSubjectsAsync(ClassSubjectConfigDTO config);

    // Student enrollment management
    Task<List<StudentEnrollmentDTO>> LoadOptionalSubjectsEntryAsync(string academicYear, string term, string @class, string stream, string category);
    Task<bool> ManageStudentEnrollmentAsync(EnrollmentRequestDTO request);
    /// <summary>
    /// Takes a list of subject codes for the single student term record named by studentTermId.
    /// </summary>
    Task<bool> SaveStudentOptionalSubjectsAsync(int studentTermId, List<string> subjectCodes);
    Task<List<AvailableOptionalSubjectDTO>> GetAvailableOptionalSubjectsAsync(int studentTermId, string className);
    /// <summary>
    /// Compares a source term with a target term within one academic year, narrowed by class,
    /// stream and category.
    /// </summary>
    Task<List<MissingOptionalSubjectDto>> GetMissingOptionalSubjectsAsync(
        string academicYear,
        string sourceTerm,
        string targetTerm,
        string className,
        string stream,
        string category);
}
