
/*
 * Contract for recording an entity change with its old and new values.
 */
namespace LanvoVik.Helpers
{
    public interface IChangeTracker
    {
        Task RecordChangeAsync(string entityType, int entityId, string changeType, object oldValues, object newValues, string changedBy);
    }
}
