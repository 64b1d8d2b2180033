/*
 * Read, create and update shapes of a holiday that runs from StartDate to EndDate. The read row
 * adds audit times and the derived Status and DaysUntil. The create body has no Id, and the update
 * body names the holiday by Id. Both bodies default IsActive to true.
 */
namespace LanvoVik.DTOs.Admin
{
    public class HolidayDTO
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable, so a holiday read back may have no update time.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Status and DaysUntil are worked out by the list procedure; a single-holiday read leaves
        /// them at their defaults.
        /// </summary>
        public string Status { get; set; } = string.Empty;
        public int DaysUntil { get; set; }
    }

    public class CreateHolidayDTO
    {
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
    }

    public class UpdateHolidayDTO
    {
        /// <summary>
        /// Picks the holiday that the update body applies to.
        /// </summary>
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
    }
}
