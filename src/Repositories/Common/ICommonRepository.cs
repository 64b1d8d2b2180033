/*
 * Declares storage access for SMS settings, SMS logs and parent contacts, each read as a full list
 * or by integer id.
 */
using LanvoVik.Models.Common;

namespace LanvoVik.Repositories.Common
{
    public interface ICommonRepository
    {
        // SMS Settings
        Task<IEnumerable<ComSmsSetting>> GetSmsSettingsAsync();
        Task<ComSmsSetting> GetSmsSettingByIdAsync(int id);
        /// <summary>
        /// Settings can only be read and updated here, with no create or delete.
        /// </summary>
        Task<ComSmsSetting> UpdateSmsSettingAsync(ComSmsSetting setting);

        // SMS Logs
        Task<IEnumerable<ComSmsLog>> GetSmsLogsAsync();
        Task<ComSmsLog> GetSmsLogByIdAsync(int id);
        /// <summary>
        /// Logs can be read and created here, with no update or delete.
        /// </summary>
        Task<ComSmsLog> CreateSmsLogAsync(ComSmsLog smsLog);

        // Parent Contacts
        Task<IEnumerable<ComParentContact>> GetParentContactsAsync();
        Task<ComParentContact> GetParentContactByIdAsync(int id);
        Task<ComParentContact> CreateParentContactAsync(ComParentContact parentContact);
        Task<ComParentContact> UpdateParentContactAsync(ComParentContact parentContact);
    }
}
