/*
 * Declares a broad assessment contract covering subjects, student enrollments, marks, optional
 * subjects and parent contacts. Students are keyed by a student number string, while enrollments,
 * subjects and parent contacts use integer ids. Term-scoped queries take the academic year and
 * term as strings.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

public interface IAssessmentService
{
    // Delete student
    Task<bool> DeleteStudentAsync(string studentNumber);

    // Subject management
    Task<SubjectDTO> CreateSubjectAsync(SubjectCreateDTO dto);
    /// <summary>
    /// The subject to change is chosen by subjectId; the DTO is the same type used for creation.
    /// </summary>
    Task<SubjectDTO> UpdateSubjectAsync(int subjectId, SubjectCreateDTO dto);
    Task<SubjectDTO> GetSubjectByCodeAsync(string code);
    Task<IEnumerable<SubjectDTO>> GetAllSubjectsAsync();

    // Student management
    Task<StudentWithEnrollmentDTO> GetEnrollmentByIdAsync(int enrollmentId);
    Task<IEnumerable<StudentWithEnrollmentDTO>> GetStudentsByTermAsync(string academicYear, string term);
    /// <summary>
    /// Narrows GetStudentsByTermAsync by adding a class name to the same year and term pair.
    /// </summary>
    Task<IEnumerable<StudentWithEnrollmentDTO>> GetStudentsByClassAsync(string academicYear, string term, string className);

    // Marks management
    Task<bool> SaveStudentMarksAsync(MarkInputDTO input);
    Task<IEnumerable<StudentMarkDTO>> GetMarksByEnrollmentAsync(int enrollmentId);

    // Optional subjects management
    Task<bool> UpdateOptionalSubjectsAsync(BulkSubjectSelectionDTO input);
    /// <summary>
    /// Optional subjects are looked up for one student within a given academic year, term and
    /// class.
    /// </summary>
    Task<IEnumerable<OptionalSubjectDTO>> GetOptionalSubjectsAsync(string studentNumber, string academicYear, string term, string className);

    // Parent contact management
    Task<ParentContactDTO> CreateParentContactAsync(ParentContactCreateDTO dto);
    Task<ParentContactDTO> UpdateParentContactAsync(int parentContactId, ParentContactCreateDTO dto);
    Task<IEnumerable<ParentContactDTO>> GetParentContactsByStudentAsync(string studentNumber);
}
