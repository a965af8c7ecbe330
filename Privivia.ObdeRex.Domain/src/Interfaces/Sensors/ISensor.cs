/*
 * Describes one sensor channel on a measuring unit. Raw bytes enter through ProcessData, and
 * listeners subscribe to DataReceived and CalcDataReceived. Data can also pass through a
 * System.Threading.Channels channel of RoutingDataContainer items, attached with AddComChannel and
 * detached with RemoveComChannel. Offsets are set through SoftSensorZeroSet, cleared by type
 * through Reset, and UnsubscribeAllHandlers drops listeners.
 */
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using System.Threading.Channels;

namespace Privivia.ObdeRex.Domain.Interfaces.Sensors
{
    public interface ISensor
    {
        event DataReceivedEventHandler DataReceived;

        event CalcDataReceivedEventHandler CalcDataReceived;
        Guid CreationId { get; }
        int SensorId { get; }
        int Channel { get; set; }
        int Color { get; set; }
        IUnit Unit { get; set; }
        string Name { get; }
        /// <summary>
        /// Properties is write-only, so it cannot be read back through this interface.
        /// </summary>
        string Properties { set; }
        bool ActionsAvailable { get; }
        List<object> CalculatedDataObjects { get; }

        float MovAvgForce { get; }

        float SoftSensorOffset { get; set; }
        Channel<RoutingDataContainer> ComChannel { get; }
        int MseId { get; }
        /// <summary> The muscle an EMG channel is placed on. </summary>
        Privivia.ObdeRex.Domain.Interfaces.Common.IMuscle Muscle { get; set; }
        int TuLinkId { get; set; }
        BodySide Side { get; }
        int Offset { get; }
        TestSide DataActiveSide { get; set; }
        bool TransferTimerActivated { get; set; }
        void ProcessData(byte[] data, int blockSize = 0);

        /// <summary>
        /// Each entry pairs a sensor with a CalculationIds value.
        /// </summary>
        void AddRemoveSensors(IEnumerable<(ISensor, CalculationIds)> sensors);
        /// <summary>
        /// collection is passed by ref, so the method may replace the caller's dictionary with a
        /// different instance, not only change its contents.
        /// </summary>
        void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args);
        void Reset(IList<SensorResetTypes> resetTypes);
        void SoftSensorZeroSet(float offset);

        void AddComChannel(Channel<RoutingDataContainer> channel);

        void RemoveComChannel();

        void PrepareDataTransfer();

        void UnsubscribeAllHandlers();

        void NotifyNameChange();
    }
}
