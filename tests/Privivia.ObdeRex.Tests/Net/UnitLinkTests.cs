using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Net
{
    public class UnitLinkTests
    {
        [Fact]
        public async Task ConnectEnrolsTheDsuAndTheContactMatAndStoresThem()
        {
            using var link = await new UnitLink().ConnectAsync();

            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null && link.Unit<IrMatUnit>() != null));
            Assert.Equal(1, link.Unit<IrMatUnit>().Port);

            // Their rows, read back in a session of its own, with their unit types.
            using var session = NHibernateHelper.GetSession();
            var mat = session.Get<Unit>(link.Unit<IrMatUnit>().UnitId);
            Assert.Equal(("IrMatUnit", 10001u), (mat.UnitType.TypeName, mat.SerialNumber));
            Assert.Equal("Dsu", session.Get<Unit>(link.Unit<Dsu>().UnitId).UnitType.TypeName);
        }

        [Fact]
        public async Task DsuStatusGivesBatteryAndCharging()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));
            link.SimDsu.BatteryMillivolts = 7250;
            link.SimDsu.Charging = true;

            link.Unit<Dsu>().GetStatus(true, false);

            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>().Battery == 7.25f));
            Assert.True(link.Unit<Dsu>().Status.HasFlag(UnitStatus.Charging));
        }

        [Fact]
        public async Task StreamedDataReachesTheMatSensorUntilStopped()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>() != null));
            var mat = link.Unit<IrMatUnit>();
            var samples = 0;
            ((Sensor)mat.Sensors[0]).DataReceived += args => samples++;

            Assert.True(await UnitLink.Until(() => samples > 3));

            mat.RequestData(TransmitMode.Stop, WirelessMode.Skip, TransferRate.None, Recording.Off);

            Assert.True(await UnitLink.Until(() => !link.SimMat.Streaming && mat.TransmitMode == TransmitMode.Stop));
        }

        [Fact]
        public async Task TimestampResetEndsInSystemSynced()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null && link.Unit<IrMatUnit>() != null));
            var synced = false;
            link.NetProxy.SystemSynced += () => synced = true;

            await link.NetProxy.ResetTimestamp(true);

            Assert.True(await UnitLink.Until(() => synced, 15000));
            Assert.True(link.Unit<Dsu>().IsSynced);
            Assert.Contains(link.Simulator.Received, r => r.JumpLevel == 0x20 && r.Command == 8 && r.Payload[0] == 1);
        }

        [Fact]
        public async Task AUnitThatStopsAnsweringIsMarkedOffline()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>() != null));

            link.SimMat.Silent = true;

            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>().Status.HasFlag(UnitStatus.Offline), 10000));
        }

        [Fact]
        public async Task KeepAliveIsSentToTheDsuAndAcknowledged()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));

            link.Unit<Dsu>().SendDummyCommand();

            Assert.True(await UnitLink.Until(() => link.Simulator.Received.Any(r => r.JumpLevel == 0x20 && r.Command == 3 && r.Payload.SequenceEqual(new byte[] { 0, 0xAA }))));
        }

        [Fact]
        public async Task OldFirmwareRaisesUnitUpdateRequired()
        {
            using var link = await new UnitLink(matFirmware: 150).StartAsync();
            (IUnit Unit, int Current, int Required)? update = null;
            link.NetProxy.UnitUpdateRequired += (unit, current, required) => update = (unit, current, required);
            await link.ConnectAsync();

            Assert.True(await UnitLink.Until(() => update != null));
            Assert.IsType<IrMatUnit>(update.Value.Unit);
            Assert.Equal(150, update.Value.Current);
        }

        [Fact]
        public async Task AFrameWithABadCrcIsCountedAsADataErrorAndTheLinkGoesOn()
        {
            using var link = await new UnitLink().ConnectAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));
            var errors = link.Settings.DataErrors;

            link.Simulator.SendCorruptFrame();

            Assert.True(await UnitLink.Until(() => link.Settings.DataErrors == errors + 1));
            link.SimDsu.BatteryMillivolts = 6900;
            link.Unit<Dsu>().GetStatus(true, false);
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>().Battery == 6.9f));
        }
    }
}
