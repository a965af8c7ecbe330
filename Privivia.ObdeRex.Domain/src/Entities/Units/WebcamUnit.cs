using System;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Unit webcam
    /// </summary>
    [Serializable]
    public class WebcamUnit
    {

    }
}
