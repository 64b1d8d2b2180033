namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// One raw scan as read from a device: the device and machine numbers, the user id or RFID tag
/// seen, the scan time, and the device's verify, in-out and work codes.
/// </summary>
public class BiometricRawLogCreateDTO
{
    public int DeviceId { get; set; }
    public int MachineNo { get; set; }
    public string? DeviceUserId { get; set; }
    public string? RFIDUID { get; set; }
    public DateTime ScanDateTime { get; set; }
    public int? VerifyMode { get; set; }
    public int? InOutMode { get; set; }
    public int? WorkCode { get; set; }
}
