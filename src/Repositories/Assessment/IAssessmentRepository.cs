/*
 * The asynchronous contract over assessment model entities for students, subjects and marks.
 * Students are reached by int id or student number, and subjects by int id or subject code. Marks
 * are listed by enrollment id rather than by student.
 */
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IAssessmentRepository
    {
        // Student methods
        Task<IEnumerable<AsstStudent>> GetAllStudentsAsync();
        Task<AsstStudent> GetStudentByIdAsync(int studentId);
        Task<AsstStudent> GetStudentByNumberAsync(string studentNumber);
        Task<AsstStudent> CreateStudentAsync(AsstStudent student);
        Task<bool> DeleteStudentAsync(int studentId);
        /// <summary>
        /// The target id is passed separately from the entity, so the call does not depend on any
        /// id field set inside the student object.
        /// </summary>
        Task<AsstStudent> UpdateStudentAsync(int studentId, AsstStudent student);
        Task<IEnumerable<AsstStudent>> SearchStudentsAsync(string searchTerm);

        // Subject methods
        Task<IEnumerable<AsstSubject>> GetAllSubjectsAsync();
        Task<AsstSubject> GetSubjectByIdAsync(int subjectId);
        Task<AsstSubject> GetSubjectByCodeAsync(string subjectCode);
        Task<AsstSubject> CreateSubjectAsync(AsstSubject subject);
        Task<AsstSubject> UpdateSubjectAsync(int subjectId, AsstSubject subject);
        Task<bool> DeleteSubjectAsync(int subjectId);
        /// <summary>
        /// Subjects are narrowed by class name alone, with no year or term argument.
        /// </summary>
        Task<IEnumerable<AsstSubject>> GetSubjectsByClassAsync(string className);

        // Mark methods
        Task<IEnumerable<AsstStudentMark>> GetMarksByEnrollmentAsync(int enrollmentId);
        Task<AsstStudentMark> CreateMarkAsync(AsstStudentMark mark);
        Task<AsstStudentMark> UpdateMarkAsync(int markId, AsstStudentMark mark);
        Task<bool> DeleteMarkAsync(int markId);
    }
}
