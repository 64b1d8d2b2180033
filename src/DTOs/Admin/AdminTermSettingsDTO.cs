namespace LanvoVik.DTOs.Admin
{
    /// <summary>
    /// A term's dates, keyed by AcademicYear and Term together. IsActive is worked out on read from
    /// the dates, not stored.
    /// </summary>
    public class AdminTermSettingsDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime NextTermBegin { get; set; }
        public bool IsActive { get; set; }
    }
}
