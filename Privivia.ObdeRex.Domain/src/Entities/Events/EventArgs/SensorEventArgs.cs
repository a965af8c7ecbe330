/*
 * Holds value-type payloads for sensor and unit events: live data packets, batches of offline
 * packages and unit notifications. Because these are structs, handlers get their own copies of the
 * flags, but Data, AdditionalData and the container are references shared with the sender, so
 * changes to their contents are seen by every holder.
 */
using System.Collections.Generic;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventArgs
{
    /// <summary>
    /// Carries a batch of offline packages from one sensor; a default instance has a null Sensor
    /// and null Data, a sample rate of 0 and all flags false.
    /// </summary>
    public struct OfflineDataReceivedEventArgs
	{
	    /// <summary>
	    /// Gets or sets the sensor that originated the event.
	    /// </summary>
	    public ISensor Sensor { get; set; }

	    /// <summary>
	    /// Gets or sets the offline data packages 
	    /// </summary>
	    public List<object[]> Data { get; set; }

	    /// <summary>
	    /// Gets or sets the data sample rate.
	    /// </summary>
	    public int DataSampleRate { get; set; }

	    /// <summary>
	    /// Determines if the data should be plotted. Currently using only static methods for storing data, so its not used..
	    /// </summary>
	    public bool ShouldPlot { get; set; }

	    /// <summary>
	    /// Gets or sets a flag that decides if the data should be saved to repository.
	    /// </summary>
	    public bool ShouldSave { get; set; }

	    /// <summary>
	    /// Calculate/Reclaculate data in controls
	    /// </summary>
	    public bool ShouldRecalculate { get; set; }

        /// <summary>
        /// Template unit attached by the sender; null by default.
        /// </summary>
        public ITemplateUnit TemplateUnit { get; set; }

        public bool LastData { get; set; }

    }

    /// <summary>
    /// One sensor's data with its plot and save flags, used as an element of
    /// DataReceivedEventArgs.AdditionalData.
    /// </summary>
    public struct DataReceivedStruct
    {
        /// <summary>
        /// Gets or sets the sensor that originated the event.
        /// </summary>
        public ISensor Sensor { get; set; }

        /// <summary>
        /// Gets or sets the data received from the sensor.
        /// </summary>
        public object[] Data { get; set; }

        /// <summary>
        /// Determines if the data should be plotted. Currently using only static methods for storing data, so its not used..
        /// </summary>
        public bool ShouldPlot { get; set; }

        /// <summary>
        /// Gets or sets a flag that decides if the data should be saved to repository.
        /// </summary>
        public bool ShouldSave { get; set; }
    }

    /// <summary>
    /// Live data from one sensor, optionally with further sensor and data entries in AdditionalData
    /// and a routing container; AdditionalData is null unless the sender creates the list.
    /// </summary>
    public struct DataReceivedEventArgs
	{
        /// <summary>
        /// Gets or sets the sensor that originated the event.
        /// </summary>
        public ISensor Sensor { get; set; }

        /// <summary>
        /// Gets or sets the data received from the sensor.
        /// </summary>
        public object[] Data { get; set; }

        /// <summary>
        /// Determines if the data should be plotted. Currently using only static methods for storing data, so its not used..
        /// </summary>
        public bool ShouldPlot { get; set; }

        /// <summary>
        /// Gets or sets a flag that decides if the data should be saved to repository.
        /// </summary>
        /// <value>
        /// 	<c>true</c> when the data should be saved; otherwise <c>false</c>.
        /// </value>
        public bool ShouldSave { get; set; }

        public bool LastValue { get; set; }

        public List<DataReceivedStruct> AdditionalData { get; set; }

        public RoutingDataContainer DataContainer { get; set; }
    }

	/// <summary>
	/// Identifies only the originating unit; the interface is written with its namespace because
	/// Interfaces.Units is not imported here.
	/// </summary>
	public struct UnitDataReceivedEventArgs
	{
		/// <summary>
		/// Gets or sets the unit that originated the event.
		/// </summary>
		public Interfaces.Units.IUnit Unit { get; set; }
	}
}
