namespace LanvoVik.DTOs.Attendance;

public class BiometricProcessRequestDTO
{
    /// <summary>
    /// Both ends of the range to process default to DateTime.Today, read as each object is built,
    /// which gives midnight of that date.
    /// </summary>
    public DateTime FromDate { get; set; } = DateTime.Today;
    public DateTime ToDate { get; set; } = DateTime.Today;
}
