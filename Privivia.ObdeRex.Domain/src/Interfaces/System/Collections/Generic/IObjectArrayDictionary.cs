/*
 * Contract for a dictionary of object arrays keyed by int, as AddData's argument shows. It can be
 * written to a stream, read back, and extended with more data.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.System.Collections.Generic
{
    public interface IObjectArrayDictionary
    {
        // Elements count is the representation of extra info available in a sensor.
        // We might use sensor type as int value in the future.
        int Count { get; }

        // We use dynamic appending functionality in case of memory limitation.
        // e.g. if a user desperately want to merge results in sensor data.
        // Enabled by default, disabled if dictionary extended.
        bool CanExtend { get; set; }
        /// <summary>
        /// Both CanExtend and IsExtended have setters, so a caller can change them directly as well
        /// as through AddData.
        /// </summary>
        bool IsExtended { get; set; }

        /// <summary>
        /// WriteToStream takes the dictionary to write as an argument rather than writing itself;
        /// ReadFromStream returns an IObjectArrayDictionary.
        /// </summary>
        void WriteToStream(IObjectArrayDictionary toWrite, Stream where);
        IObjectArrayDictionary ReadFromStream(Stream from);

        // Using this hook we "extend" collection, mark it as extended, and lock appending functionality
        // Memory danger!
        IObjectArrayDictionary AddData(Dictionary<int, object[]> newData);
    }
}
