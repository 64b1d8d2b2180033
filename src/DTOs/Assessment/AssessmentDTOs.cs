/*
 * Data shapes for assessment screens: dashboard counts, student mark rows, optional-subject
 * enrollment requests and responses, public holidays and flat report-card rows. Each class only
 * carries properties and has no behaviour. Students are keyed by StudentTermId in some shapes and
 * by StudentNumber in others, so callers must use the shape that matches the key they hold. Marks
 * are int? in the grid and bulk rows but decimal? in component and report rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Assessment
{
    /// <summary>
    /// Holds one overall student count plus breakdowns by class and by class and stream. Both lists
    /// start empty, so a result with no groups serialises as empty arrays rather than null.
    /// </summary>
    public class DashboardStatsDTO
    {
 
        public int TotalStudents { get; set; }
        public List<ClassStatsDTO> ByClass { get; set; } = new List<ClassStatsDTO>();
        public List<DashboardStreamStatsDTO> ByClassAndStream { get; set; } = new()
        {   
        };
        }

    /// <summary>
    /// One student per row, keyed by StudentTermId. The mark columns are flat fields rather than a
    /// list, so the set of columns is fixed at these twelve.
    /// </summary>
    public class StudentMarksBySubjectRowApi
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        /// <summary>
        /// OtherName has no default, so unlike the other name fields it is null when unset.
        /// </summary>
        public string OtherName { get; set; }

        // ✅ All mark properties are NULLABLE
        public int? P1 { get; set; }
        public int? P2 { get; set; }
        public int? P3 { get; set; }
        public int? P4 { get; set; }
        public int? P5 { get; set; }
        public int? A { get; set; }
        public int? C { get; set; }
        public int? E { get; set; }
        public int? T { get; set; }
        public int? G { get; set; }
        public int? R { get; set; }
        public int? I { get; set; }
    }
    /// <summary>
    /// Bulk-save row keyed by StudentNumber rather than StudentTermId. Its eleven mark fields use
    /// different names from the grid row, so mapping between the two shapes must pair the fields by
    /// hand.
    /// </summary>
    public class StudentMarkBulkRowApi
    {
        public string StudentNumber { get; set; } = "";
        public int? M1 { get; set; }
        public int? M2 { get; set; }
        public int? M3 { get; set; }
        public int? M4 { get; set; }
        public int? MA { get; set; }
        public int? MC { get; set; }
        public int? ME { get; set; }
        public int? MT { get; set; }
        public int? MG { get; set; }
        public int? MR { get; set; }
        public int? MI { get; set; }
    }

    public class BulkSaveStudentMarksResponseApi
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
    }
    /// <summary>
    /// Mark is decimal? here, unlike the int? marks in the grid rows, so fractional values fit.
    /// </summary>
    public class ComponentMarkDto
    {
        public int StudentTermId { get; set; }
        public int ComponentId { get; set; }
        public decimal? Mark { get; set; }
    }

    /// <summary>
    /// Carries one student's optional subjects for two terms, SourceTerm and TargetTerm. Both
    /// subject sets are single strings rather than lists, so their separator format is set by
    /// whatever fills them.
    /// </summary>
    public class MissingOptionalSubjectDto
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; }
        public string Class { get; set; } = "";
        public string? Stream { get; set; }
        public string? Category { get; set; }
        public string TermOneOptionalSubjects { get; set; } = "";
        public string SelectedOptionalSubjects { get; set; } = "";
        public string SourceTerm { get; set; } = "";
        public string TargetTerm { get; set; } = "";
    }
        public class UpsertStudentOptionalSubjectsRequestApi
    {
        public string StudentNumber { get; set; } = string.Empty;
        public List<SubjectOptionDTO> Subjects { get; set; } = new List<SubjectOptionDTO>();
    }




    public class StudentOptionalSubjectRowApi
    {
        /// <summary>
        /// By default, [Required] rejects both null and empty strings. Because of the string.Empty
        /// default, an omitted field still fails model validation.
        /// </summary>
        [Required]
        public string StudentNumber { get; set; } = string.Empty;

        [Required]
        public string SubjectCode { get; set; } = string.Empty;

        public bool IsSelected { get; set; }
    }

    public class BulkUpdateOptionalSubjectsPerStudentRequestApi
    {
        [Required]
        public string AcademicYear { get; set; } = string.Empty;

        [Required]
        public string Term { get; set; } = string.Empty;

        [Required]
        public string Class { get; set; } = string.Empty;

        public string? Stream { get; set; }

        /// <summary>
        /// On a list, [Required] only checks for null, so an empty Rows list passes validation.
        /// </summary>
        [Required]
        public List<StudentOptionalSubjectRowApi> Rows { get; set; } = new();
    }

    public class BulkUpdateOptionalSubjectsResponseApi
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
    }
    public class SubjectConfigItem
    {
        public string SubjectCode { get; set; } = string.Empty;
        public bool IsCompulsory { get; set; }
        public int? MaxStudents { get; set; }
    }

    /// <summary>
    /// Nothing in this class keeps the counts in step with the subject strings; whoever fills the
    /// row sets both.
    /// </summary>
    public class StudentEnrollmentDTO
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; }
        public string SelectedOptionalSubjects { get; set; } = "";
        public string CompulsorySubjects { get; set; } = "";
        public string AvailableOptionalSubjects { get; set; } = "";
        public int OptionalCount { get; set; }
        public int AvailableOptionalCount { get; set; }
    }

    public class StudentOptionalSubjectsRequestDTO
    {
        public int StudentTermId { get; set; }
        public List<string> SubjectCodes { get; set; } = new List<string>();
    }
    /// <summary>
    /// HolidayDate is not nullable, so an unset value reads as DateTime.MinValue, while CreatedDate
    /// can be null.
    /// </summary>
    public class PublicHolidayDto
    {
        public int HolidayId { get; set; }
        public string AcademicYear { get; set; }
        public string HolidayName { get; set; }
        public DateTime HolidayDate { get; set; }
        public string Description { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Term { get; set; }
    }
/// <summary>
/// Each instance carries one subject paper for one student, and the student and class fields repeat
/// on each one. A card for a student with several subjects therefore comes as several rows.
/// </summary>
public class ReportCardDTO
{
    public int StudentTermId { get; set; }
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
    public string Stream { get; set; }
    public string Section { get; set; }
    public string StudentStatus { get; set; }
    
    public int StudentId { get; set; }
    public string StudentNumber { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string OtherName { get; set; }
    public string Gender { get; set; }
    
    public string SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public string SubjectType { get; set; }
    
    public string PaperName { get; set; }
    public decimal? A1 { get; set; }
    public decimal? A2 { get; set; }
    public decimal? A3 { get; set; }
    public decimal? A4 { get; set; }
    public decimal? A5 { get; set; }
    /// <summary>
    /// Nothing here computes the count, total, expected total or average from A1 to A5. These
    /// fields hold whatever the source supplies.
    /// </summary>
    public int? Number_Of_A_Components { get; set; }
    public decimal? Total_A_Marks { get; set; }
    public decimal? Expected_A_Total { get; set; }
    public decimal? Average_A_Score { get; set; }
    public decimal? CW { get; set; }
    public decimal? EOT_Mark { get; set; }
    public decimal? Total_Score { get; set; }
    public string Grade { get; set; }
    public string Remark { get; set; }
    public decimal? StudentAverage { get; set; }
    
    public string ClassTeacherComment { get; set; }
    public string HeadTeacherComment { get; set; }
}

}
