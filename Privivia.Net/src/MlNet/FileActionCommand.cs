/*
 * Lists the file-handling argument codes, 0 to 3, that accompany a data file action command. They
 * choose standard or custom file names, or delete files.
 */
namespace Privivia.Net.MlNet
{
    /// <summary>
    /// A collection of file naming action control codes that the measurement server
    /// may select when it intends to issue a wireless mode code for command 
    /// control of the respective units.
    /// </summary>
    public enum FileActionCommand
    {
        /// <summary>
        /// Use a conventional file naming convention and directory structure.
        /// </summary>
        UseStandardFileName = 0,
        /// <summary>
        /// Allow the Measurement Server to send a custom file folder name followed
        /// by a custom filename. The filename will limited to eight characters and
        /// an additional three characters for extensions.
        /// </summary>
        UseCustomFileName = 1,
        /// <summary>
        /// The deletion codes continue the ascending sequence at 2 and 3. As with the naming codes,
        /// the unit reads the numeric value, so these must not be renumbered.
        /// </summary>
        DeleteFileWithCustomName = 2,
        DeleteAllFiles = 3
    }
}
