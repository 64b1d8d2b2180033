/*
 * Holds the result of an analysis request: a message, a list of student grid rows each with its
 * own SubjectValues map, and two lists of column and row names. Every list and dictionary starts
 * empty rather than null, so callers can enumerate it until something assigns null.
 */
using System.Collections.Generic;

namespace DradebexWpf070.DTOs
{
    public class AnalysisResponse
    {
        public string Message { get; set; }
        public List<AnalysisGridRow> GridRows { get; set; } = new List<AnalysisGridRow>();
        public List<string> SubjectColumns { get; set; } = new List<string>();
        public List<string> ComponentRows { get; set; } = new List<string>();
    }

    public class AnalysisGridRow
    {
        public string StudentNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OtherName { get; set; }
        public string Class { get; set; }
        public string Stream { get; set; }
        public string Category { get; set; }
        public string RowType { get; set; }
        public Dictionary<string, string> SubjectValues { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Null parts become empty in the interpolation and Trim removes the leftover space, so
        /// FirstName null with LastName "Doe" gives "Doe", and both null give "".
        /// </summary>
        public string StudentName => $"{FirstName} {LastName}".Trim();
    }
}
