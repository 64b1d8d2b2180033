/*
 * Grade descriptor and grade remark data, each with its own MinMark to MaxMark band; a descriptor
 * holds its remarks in Remarks, and each remark also carries a DescriptorId.
 */
namespace LanvoVik.DTOs.Admin
{
    public class GradeDescriptorDTO
    {
        public int DescriptorId { get; set; }
        public string Grade { get; set; } = string.Empty;
        public string DescriptorName { get; set; } = string.Empty;
        public string GradeLevel { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public int SortOrder { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Computed on each read with two decimals, so a MinMark of 50 and a MaxMark of 64.5 give
        /// "50.00 - 64.50".
        /// </summary>
        public string MarkRange => $"{MinMark:F2} - {MaxMark:F2}";
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<GradeRemarkDTO> Remarks { get; set; } = new();
    }

    public class GradeRemarkDTO
    {
        public int RemarkId { get; set; }
        public int DescriptorId { get; set; }
        public string RemarkText { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public bool IsActive { get; set; }
    }
}
