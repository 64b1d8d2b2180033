/*
 * Links a student number to a device user id, an RFID tag, or both; IsActive defaults to true.
 */
namespace LanvoVik.DTOs.Attendance;

public class StudentBiometricMapRequestDTO
{
    public string StudentNumber { get; set; } = "";
    public string? DeviceUserId { get; set; }
    public string? RFIDUID { get; set; }
    public bool IsActive { get; set; } = true;
}
