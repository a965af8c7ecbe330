/*
 * Carries one received data event and its template unit through trigger processing, together with
 * mutable timestamp, edge, index and distance state.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess;

public class TriggerProcessingContext
{
    public DataReceivedEventArgs EventArgs { get; init; }
    public TemplateUnit TemplateUnit { get; init; }
    
    /// <summary>
    /// These read through EventArgs, so it must be set before they are used.
    /// </summary>
    public object[] Data => EventArgs.Data;
    public bool LastValue => EventArgs.LastValue;
    public ISensor Sensor => EventArgs.Sensor;

    public int Timestamp { get; set; }
    public byte Edge { get; set; }
    public int Index { get; set; }
    public float Dist { get; set; }         // distance between replicates
    public float TempDist { get; set; }     // temporary distance between replicates

}
