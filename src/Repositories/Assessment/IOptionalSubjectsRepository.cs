/*
 * The asynchronous contract for class subject setup and student optional-subject enrollment. Most
 * lookups take the academic year, term and class, with class written as @class because class is a
 * C# keyword.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IOptionalSubjectsRepository
    {
        Task<List<ClassSubjectDTO>> GetClassSubjectsAsync(string academicYear, string term, string @class);
        Task<bool> ConfigureClassSubjectsAsync(ClassSubjectConfigDTO config);
        Task<List<StudentEnrollmentDTO>> LoadOptionalSubjectsEntryAsync(string academicYear, string term, string @class, string stream, string category);
        Task<bool> ManageStudentEnrollmentAsync(EnrollmentRequestDTO request);
        /// <summary>
        /// The selection is passed as a list of subject codes for one student term id.
        /// </summary>
        Task<bool> SaveStudentOptionalSubjectsAsync(int studentTermId, List<string> subjectCodes);
        Task<List<AvailableOptionalSubjectDTO>> GetAvailableOptionalSubjectsAsync(int studentTermId, string className);
        /// <summary>
        /// Two term arguments, a source and a target, are compared within one academic year and
        /// class.
        /// </summary>
        Task<List<MissingOptionalSubjectDto>> GetMissingOptionalSubjectsAsync(string academicYear, string sourceTerm, string targetTerm, string className, string stream, string category);
    }
}
