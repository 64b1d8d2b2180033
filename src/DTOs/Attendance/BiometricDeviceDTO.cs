/*
 * Settings for one biometric attendance device: its network address and port, its machine number
 * and communication key, its location and its active state.
 */
namespace LanvoVik.DTOs.Attendance;

public class BiometricDeviceDTO
{
    public int DeviceId { get; set; }
    public string DeviceName { get; set; } = "";
    public string? DeviceModel { get; set; }

    public string IPAddress { get; set; } = "";
    public int Port { get; set; }

    public int MachineNo { get; set; }
    public int CommKey { get; set; }

    public string? Location { get; set; }

    public bool IsActive { get; set; }
    public DateTime ModifiedDate { get; set; }
}
