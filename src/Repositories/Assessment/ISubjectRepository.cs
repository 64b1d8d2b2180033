/*
 * The asynchronous contract for subject entities: CRUD by id or code, plus listings of compulsory
 * subjects, optional subjects, or subjects for a class.
 */
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface ISubjectRepository
    {
        Task<IEnumerable<AsstSubject>> GetAllSubjectsAsync();
        Task<AsstSubject> GetSubjectByIdAsync(int subjectId);
        Task<AsstSubject> GetSubjectByCodeAsync(string subjectCode);
        Task<AsstSubject> CreateSubjectAsync(AsstSubject subject);
        Task<AsstSubject> UpdateSubjectAsync(int subjectId, AsstSubject subject);
        Task<bool> DeleteSubjectAsync(int subjectId);
        /// <summary>
        /// Compulsory and optional subjects are fetched by two separate calls, neither taking a
        /// filter argument.
        /// </summary>
        Task<IEnumerable<AsstSubject>> GetCompulsorySubjectsAsync();
        Task<IEnumerable<AsstSubject>> GetOptionalSubjectsAsync();
        Task<IEnumerable<AsstSubject>> GetSubjectsByClassAsync(string className);
    }
}
