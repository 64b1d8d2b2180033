/*
 * Optional holiday query criteria; a null field carries no value.
 */
namespace LanvoVik.DTOs.Admin
{
    public class HolidayFilterDTO
    {
        public string? Type { get; set; }
        public bool? IsActive { get; set; }
        public int? Year { get; set; }
        /// <summary>
        /// Past and upcoming both default to true.
        /// </summary>
        public bool IncludePast { get; set; } = true;
        public bool IncludeUpcoming { get; set; } = true;
    }
}
