/*
 * Grid and term-setup shapes. Each StudentMarkGridRowApi holds one component mark for one student
 * and paper, with the student fields repeated on every row. The two term classes differ in date
 * nullability: reads may lack dates, while writes always carry all three.
 */
using System;

namespace LanvoVik.DTOs.Assessment;

public class StudentMarkGridRowApi
{
 
    public int StudentTermId { get; set; }
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; }

    public int PaperId { get; set; }
    public string PaperName { get; set; } = string.Empty;

    public int ComponentId { get; set; }
    public string ComponentCode { get; set; } = string.Empty;
    /// <summary>
    /// Mark, Grade, Remark and GradedDate can all be absent for a component not yet marked.
    /// </summary>
    public decimal? Mark { get; set; }
    public string Grade { get; set; }
    public string Remark { get; set; }
    public DateTime? GradedDate { get; set; }

    public string SubjectType { get; set; } = string.Empty;
    public string CompulsorySubjects { get; set; } = "";
    public string SelectedOptionalSubjects { get; set; } = "";
}
    public class TermSetupDto
    {
        public string AcademicYear { get; set; }
        public string Term { get; set; }
        public DateTime? TermBegin { get; set; }
        public DateTime? TermEnd { get; set; }
        public DateTime? NextTermBegin { get; set; }
    }
    /// <summary>
    /// Its dates are non-nullable, so an omitted date binds as DateTime.MinValue rather than
    /// failing as null.
    /// </summary>
    public class SetTermDatesDto
    {
        public string AcademicYear { get; set; }
        public string Term { get; set; }
        public DateTime TermBegin { get; set; }
        public DateTime TermEnd { get; set; }
        public DateTime NextTermBegin { get; set; }
    }
