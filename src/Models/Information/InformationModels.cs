/*
 * Models for school information, grade scales, subject categories, holidays, report comments and
 * term settings. Apart from the integer keys, every property is a nullable string, so a missing
 * grade, remark, term or comment text reads as null rather than empty. Comment is addressed by
 * academic year, term, class and stream text, and TermSetting by academic year and term.
 */
namespace LanvoVik.Models.Information
{
    public class InfoSchoolInformation
    {
        public int InformationId { get; set; }
    }

    public class StdEnrollment
    {
        public int Id { get; set; }
    }

    public class GradeScale
    {
        public int GradeId { get; set; }
        public string? Grade { get; set; }
        public string? Remark { get; set; }
        public string? GradeLevel { get; set; }
    }

    public class SubjectCategory
    {
        public int SubjectId { get; set; }
        public string? SubjectCode { get; set; }
        public string? SubjectName { get; set; }
        public string? Level { get; set; }
    }

    public class Holiday
    {
        public int Id { get; set; }
    }

    public class Comment
    {
        public int Id { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        /// <summary>
        /// A property named Class, so code that uses it writes the member name, for example
        /// comment.Class.
        /// </summary>
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? CommentType { get; set; }
        public string? CommentText { get; set; }
    }

    public class TermSetting
    {
        public int TermId { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
    }
}
