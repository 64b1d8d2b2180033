/*
 * A stored raw scan as listed back. It adds the log id, the device name, the student number
 * matched to the scan, whether and when the scan was processed, its attendance source and its
 * creation time.
 */
namespace LanvoVik.DTOs.Attendance;

public class BiometricRawLogDTO
{
    public long RawLogId { get; set; }

    public int DeviceId { get; set; }
    public string DeviceName { get; set; } = "";

    public int MachineNo { get; set; }

    public string? DeviceUserId { get; set; }
    public string? RFIDUID { get; set; }

    /// <summary>
    /// Nullable, so a scan can be listed without a matched student.
    /// </summary>
    public string? StudentNumber { get; set; }

    public DateTime ScanDateTime { get; set; }

    public int? VerifyMode { get; set; }
    public int? InOutMode { get; set; }
    public int? WorkCode { get; set; }

    public bool IsProcessed { get; set; }
    public DateTime? ProcessedDate { get; set; }

    public string AttendanceSource { get; set; } = "";

    public DateTime CreatedAt { get; set; }
}
