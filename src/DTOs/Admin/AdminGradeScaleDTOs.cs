/*
 * Three shapes of one grade band for the admin portal: a read row, a create body with no id, and
 * an update body that names the band by GradeId. All three carry the same mark range, grade level
 * and descriptor fields, so a read row can be copied field by field into an update body.
 */
namespace LanvoVik.DTOs.Admin
{
    public class AdminGradeScaleDTO
    {
        public int GradeId { get; set; }
        public string Grade { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public string GradeLevel { get; set; } = string.Empty;
        public string Descriptor { get; set; } = string.Empty;
        /// <summary>
        /// Filled only by the single-grade read; the list leaves it empty.
        /// </summary>
        public string Remark { get; set; } = string.Empty;
    }

    /// <summary>
    /// Carries no GradeId, so the band to create is described only by its own fields.
    /// </summary>
    public class CreateAdminGradeScaleDTO
    {
        public string Grade { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public string GradeLevel { get; set; } = string.Empty;
        public string Descriptor { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }

    public class UpdateAdminGradeScaleDTO
    {
        public int GradeId { get; set; }
        public string Grade { get; set; } = string.Empty;
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public string GradeLevel { get; set; } = string.Empty;
        public string Descriptor { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }
}
