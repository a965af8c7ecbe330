using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Tests.Calc;
using Xunit;

namespace Privivia.ObdeRex.Tests.Domain
{
    /// <summary>
    /// The linear speed sensor's packets: timestamp, step, count, then velocity, distance and
    /// force per point.
    /// </summary>
    public class DynaSpeedSensorTests
    {
        [Fact]
        public void PacketNotSentStillLeavesItsLastDistanceForZeroSet()
        {
            Lab.Services();
            var sensor = new DynaSpeedSensor(null, 0) { SkipDataSending = true };
            sensor.ProcessData(BitConverter.GetBytes(1000).Concat(new byte[] { 10, 2 })
                .Concat(new[] { 0.5f, 2.0f, 10f, 0.5f, 2.5f, 10f }.SelectMany(BitConverter.GetBytes)).ToArray());
            sensor.ZeroSet();

            Assert.Equal(2.5f, sensor.AbsDistance);
            Assert.Equal(2.5f, sensor.Offset);
        }
    }
}
