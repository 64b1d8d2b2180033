/*
 * Wraps the EF Core SchoolDbContext with async create, read, update, delete and lookup operations
 * for assessment students, subjects and student marks. Every write calls SaveChangesAsync before
 * returning, so each call commits on its own and no transaction spans calls. Updates and deletes
 * first load the entity by key and return null or false when it is absent, which lets callers tell
 * a missing row from a completed change. The injected context is the only state, so an instance
 * shares that context's change tracker and lifetime.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public class AssessmentRepository : IAssessmentRepository
    {
        private readonly SchoolDbContext _context;

        public AssessmentRepository(SchoolDbContext context)
        {
            _context = context;
        }

        // Student Methods
        public async Task<IEnumerable<AsstStudent>> GetAllStudentsAsync()
        {
            return await _context.AsstStudents.ToListAsync();
        }

        public async Task<AsstStudent?> GetStudentByIdAsync(int studentId)
        {
            // FindAsync returns an entity the context already tracks without querying, and null
            // when no row has that key.
            return await _context.AsstStudents.FindAsync(studentId);
        }

        public async Task<AsstStudent?> GetStudentByNumberAsync(string studentNumber)
        {
            // Only the first match is returned, so duplicate student numbers resolve to whichever
            // row the database yields first.
            return await _context.AsstStudents
                .FirstOrDefaultAsync(s => s.StudentNumber == studentNumber);
        }

        public async Task<AsstStudent> CreateStudentAsync(AsstStudent student)
        {
            _context.AsstStudents.Add(student);
            // After saving, any database-generated key is written back onto this same instance, so
            // returning it hands the caller the new id.
            await _context.SaveChangesAsync();
            return student;
        }

        public async Task<AsstStudent?> UpdateStudentAsync(int studentId, AsstStudent student)
        {
            var existingStudent = await _context.AsstStudents.FindAsync(studentId);
            if (existingStudent == null)
                return null;

            // The key is not copied, so studentId alone decides which row changes even if the
            // student argument carries a different id.
            existingStudent.StudentNumber = student.StudentNumber;
            existingStudent.FirstName = student.FirstName;
            existingStudent.LastName = student.LastName;
            existingStudent.OtherName = student.OtherName;
            existingStudent.Gender = student.Gender;
            existingStudent.Residence = student.Residence;
            existingStudent.House = student.House;
            existingStudent.PhotoPath = student.PhotoPath;
            existingStudent.LIN = student.LIN;
            existingStudent.Username = student.Username;
            existingStudent.Status = student.Status;

            // Change tracking compares against the values FindAsync loaded, so only fields whose
            // values differ are written.
            await _context.SaveChangesAsync();
            return existingStudent;
        }

        public async Task<bool> DeleteStudentAsync(int studentId)
        {
            var student = await _context.AsstStudents.FindAsync(studentId);
            if (student == null)
                return false;

            _context.AsstStudents.Remove(student);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<IEnumerable<AsstStudent>> SearchStudentsAsync(string searchTerm)
        {
            // A row matches when the term appears anywhere in the number, first name or last name;
            // for example 'an' matches both 'Joanna' and 'Ryan'.
            return await _context.AsstStudents
                .Where(s => s.StudentNumber.Contains(searchTerm) ||
                           s.FirstName.Contains(searchTerm) ||
                           s.LastName.Contains(searchTerm))
                .ToListAsync();
        }

        // Subject Methods
        public async Task<IEnumerable<AsstSubject>> GetAllSubjectsAsync()
        {
            return await _context.AsstSubjects.ToListAsync();
        }

        public async Task<AsstSubject?> GetSubjectByIdAsync(int subjectId)
        {
            return await _context.AsstSubjects.FindAsync(subjectId);
        }

        public async Task<AsstSubject?> GetSubjectByCodeAsync(string subjectCode)
        {
            return await _context.AsstSubjects
                .FirstOrDefaultAsync(s => s.SubjectCode == subjectCode);
        }

        public async Task<AsstSubject> CreateSubjectAsync(AsstSubject subject)
        {
            _context.AsstSubjects.Add(subject);
            await _context.SaveChangesAsync();
            return subject;
        }

        public async Task<AsstSubject?> UpdateSubjectAsync(int subjectId, AsstSubject subject)
        {
            var existingSubject = await _context.AsstSubjects.FindAsync(subjectId);
            if (existingSubject == null)
                return null;

            // Only code and name are copied; any other values on the subject argument are ignored.
            existingSubject.SubjectCode = subject.SubjectCode;
            existingSubject.SubjectName = subject.SubjectName;

            await _context.SaveChangesAsync();
            return existingSubject;
        }

        public async Task<bool> DeleteSubjectAsync(int subjectId)
        {
            var subject = await _context.AsstSubjects.FindAsync(subjectId);
            if (subject == null)
                return false;

            _context.AsstSubjects.Remove(subject);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Filters the class-to-subject link rows by class name and projects each row to its
        /// subject. Without a Distinct, a subject linked twice to one class appears twice, and an
        /// unknown class gives an empty list.
        /// </summary>
        public async Task<IEnumerable<AsstSubject>> GetSubjectsByClassAsync(string className)
        {
            // subjects assigned to a specific class
            return await _context.AsstClassSubjects
                .Where(cs => cs.Class == className)
                .Include(cs => cs.Subject)
                .Select(cs => cs.Subject)
                .ToListAsync();
        }

        // Mark Methods
        public async Task<IEnumerable<AsstStudentMark>> GetMarksByEnrollmentAsync(int enrollmentId)
        {
            // Include loads each mark's Subject, so callers can read subject details without a
            // second query.
            return await _context.AsstStudentMarks
                .Where(m => m.EnrollmentId == enrollmentId)
                .Include(m => m.Subject)
                .ToListAsync();
        }

        public async Task<AsstStudentMark> CreateMarkAsync(AsstStudentMark mark)
        {
            _context.AsstStudentMarks.Add(mark);
            await _context.SaveChangesAsync();
            return mark;
        }

        public async Task<AsstStudentMark?> UpdateMarkAsync(int markId, AsstStudentMark mark)
        {
            var existingMark = await _context.AsstStudentMarks.FindAsync(markId);
            if (existingMark == null)
                return null;

            // Only MarkValue changes, so this method cannot move a mark to another enrollment or
            // subject.
            existingMark.MarkValue = mark.MarkValue;

            await _context.SaveChangesAsync();
            return existingMark;
        }

        public async Task<bool> DeleteMarkAsync(int markId)
        {
            var mark = await _context.AsstStudentMarks.FindAsync(markId);
            if (mark == null)
                return false;

            _context.AsstStudentMarks.Remove(mark);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
