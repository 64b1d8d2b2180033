/*
 * Models for feature flags, API versions, API endpoints and API modules, plus SMS settings, SMS
 * logs and parent contacts. FeatureFlag, ApiVersion and ApiEndpoint carry full column sets, while
 * the remaining four classes declare only an integer key. Non-nullable strings start as empty
 * text, and optional values are nullable.
 */
namespace LanvoVik.Models.Common
{
    public class FeatureFlag
    {
        public int Id { get; set; }
        public string FeatureKey { get; set; } = string.Empty;
        public string FeatureName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsEnabled { get; set; }
        public string? EnabledForRole { get; set; }
        public string? EnabledForSchool { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Held as text rather than a number, so any value is accepted here and a new instance
        /// reads "100".
        /// </summary>
        public string RolloutPercentage { get; set; } = "100";
        public DateTime CreatedAt { get; set; }
        public DateTime? ModifiedAt { get; set; }
    }

    public class ApiVersion
    {
        public int Id { get; set; }
        public string VersionNumber { get; set; } = string.Empty;
        public string VersionType { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public string Status { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
        /// <summary>
        /// DeprecatedAt and RetiredAt are nullable, so a version can carry neither, either or both
        /// dates.
        /// </summary>
        public DateTime? DeprecatedAt { get; set; }
        public DateTime? RetiredAt { get; set; }
    }

    public class ApiEndpoint
    {
        public int Id { get; set; }
        public string ControllerName { get; set; } = string.Empty;
        public string ActionName { get; set; } = string.Empty;
        public string HttpMethod { get; set; } = string.Empty;
        public string RouteTemplate { get; set; } = string.Empty;
        /// <summary>
        /// A version string, not a reference to an ApiVersion row; no navigation property links the
        /// two types.
        /// </summary>
        public string ApiVersion { get; set; } = string.Empty;
        /// <summary>
        /// Plain nullable text with no navigation to a FeatureFlag.
        /// </summary>
        public string? FeatureKey { get; set; }
        public string Status { get; set; } = string.Empty;
        public string? ReplacementEndpoint { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class ApiModule
    {
        public int Id { get; set; }
    }

    public class ComSmsSetting
    {
        public int SettingId { get; set; }
    }

    public class ComSmsLog
    {
        public int SmsLogId { get; set; }
    }

    public class ComParentContact
    {
        public int ParentContactId { get; set; }
    }
}
