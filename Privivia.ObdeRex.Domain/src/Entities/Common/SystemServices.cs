/*
 * Lists system service states and notices, from syncing and unit or database updating to
 * validation, warnings and failures, with None at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum SystemServices
    {
        None,
        Synchronization,
        UnitUpdate,
        DbRecordExists,
        NewDbRecordAdded,
        UnitUpdating,
        DataBaseUpdating,
        Validating,
        ValidationNotice,
        CloudDownloadFailed,
        UndefinedUnitWarning,
        LaserBootloaderWarning,
        DbAccessFailed
    }
}
