/*
 * Student model with enrollment and guardian children linked both ways: each child holds a
 * StudentId and a nullable Student reference. Student starts with empty lists for both
 * collections, so they are never null on a new instance. EnrollmentStd stands apart with only an
 * Id.
 */
namespace LanvoVik.Models.Enrollment
{
    public class Student
    {
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string? RegistrationNumber { get; set; }
        public ICollection<StudentEnrollment> Enrollments { get; set; } = new List<StudentEnrollment>();
        public ICollection<StudentGuardian> Guardians { get; set; } = new List<StudentGuardian>();
    }

    public class StudentEnrollment
    {
        public int EnrollmentId { get; set; }
        public int StudentId { get; set; }
        public Student? Student { get; set; }
    }

    public class StudentGuardian
    {
        public int GuardianId { get; set; }
        public int StudentId { get; set; }
        public Student? Student { get; set; }
    }

    public class EnrollmentStd
    {
        public int Id { get; set; }
    }
}
