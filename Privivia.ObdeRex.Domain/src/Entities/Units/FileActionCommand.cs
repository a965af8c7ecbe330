/*
 * File actions with explicit values 0x00 to 0x03: standard or custom file name, delete one file or
 * all.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum FileActionCommand
    {
        UseStandardFileName = 0x00,
        UseCustomFileName = 0x01,
        DeleteFileWithCustomName = 0x02,
        DeleteAllFiles = 0x03
    }
}
