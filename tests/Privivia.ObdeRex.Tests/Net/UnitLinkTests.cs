/*
 * Drives the program against the simulated Dsu and units that UnitLink starts on loopback. The
 * tests cover finding and storing units, battery status, streaming, timestamp sync, offline
 * detection, keep-alive, firmware checks, raw-data setup, concurrent buffering and bad frames.
 * Each test owns its UnitLink in a using block, so the program and simulator stop when it ends.
 * Replies arrive asynchronously, so every check polls with UnitLink.Until, which returns the
 * condition's last value after its timeout; Assert.True then fails instead of hanging.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Net
{
    public class UnitLinkTests
    {
        [Fact]
        public async Task StartConnectsTheDsuAndBothUnitsAndStoresThemAndFindsThemAgainOnARestart()
        {
            using var link = await new UnitLink().StartAsync();

            // Three units means the Dsu plus the mat and laser added by UnitLink.
            Assert.True(await UnitLink.Until(() => link.NetProxy.Units.Count == 3));
            // Sorting by port gives a fixed order: Dsu on 0, mat on 1, laser on 2.
            var units = link.NetProxy.Units.OrderBy(u => u.Port).ToList();
            Assert.Equal(new[] { ("Dsu", 0u), ("IrMatUnit", 1u), ("LaserUnit", 2u) }, units.Select(u => (u.UnitType.TypeName, (uint)u.Port)));
            // Three distinct ids show that each unit got its own stored row.
            Assert.Equal(3, units.Select(u => u.UnitId).Distinct().Count());

            // Their rows, read back in a session of its own, with their unit types.
            using var session = NHibernateHelper.GetSession();
            // The rows are read in a separate session, never the data manager's, as UnitLink
            // requires.
            var rows = units.Select(u => session.Get<Unit>(u.UnitId)).ToList();
            Assert.Equal(new[] { ("Dsu", 40001u), ("IrMatUnit", 10001u), ("LaserUnit", 10002u) }, rows.Select(r => (r.UnitType.TypeName, r.SerialNumber)));

            // Restarted with the Dsu left on, then after it was switched off and on: the same
            // units come back, no row is added, and the settings are saved after them.
            var stored = session.QueryOver<Unit>().RowCount();
            // The restart with the Dsu left on comes first; the second pass replaces the simulator
            // with one on a new port.
            foreach (var switchedOff in new[] { false, true })
            {
                await link.Restart(switchedOff);
                // The same ids in the same port order show that the units were matched to their
                // existing rows, not inserted again.
                Assert.Equal(units.Select(u => u.UnitId), link.NetProxy.Units.OrderBy(u => u.Port).Select(u => u.UnitId));
                Assert.Equal(stored, session.QueryOver<Unit>().RowCount());
                // Saving the settings after the units must still succeed after either kind of
                // restart.
                Assert.True(IoC.Get<IAppDataManager>().Persist(IoC.Get<ISystemSettings>()));
            }
        }

        [Fact]
        public async Task DsuStatusGivesBatteryAndCharging()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));
            // The values are set on the simulator before GetStatus, so the reply carries them;
            // 7250 mV is read as a Battery of 7.25.
            link.SimDsu.BatteryMillivolts = 7250;
            link.SimDsu.Charging = true;

            link.Unit<Dsu>().GetStatus(true, false);

            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>().Battery == 7.25f));
            Assert.True(link.Unit<Dsu>().Status.HasFlag(UnitStatus.Charging));
        }

        [Fact]
        public async Task StreamedDataReachesTheMatSensorUntilStopped()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>() != null));
            var mat = link.Unit<IrMatUnit>();
            var samples = 0;
            ((Sensor)mat.Sensors[0]).DataReceived += args => samples++;

            // More than three samples on the mat's first sensor show that data keeps streaming,
            // not just a single packet.
            Assert.True(await UnitLink.Until(() => samples > 3));

            mat.RequestData(TransmitMode.Stop, WirelessMode.Skip, TransferRate.None, Recording.Off);

            // Both sides must agree: the simulator has stopped streaming and the program's mat
            // reports TransmitMode.Stop.
            Assert.True(await UnitLink.Until(() => !link.SimMat.Streaming && mat.TransmitMode == TransmitMode.Stop));
        }

        [Fact]
        public async Task TimestampResetEndsInSystemSynced()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null && link.Unit<IrMatUnit>() != null));
            var synced = false;
            // The handler is attached before the reset, so a quick sync is not missed.
            link.NetProxy.SystemSynced += () => synced = true;

            await link.NetProxy.ResetTimestamp(true);

            // The timeout is 15 s, longer than the 8 s default, because the reset runs through
            // several exchanges before SystemSynced fires.
            Assert.True(await UnitLink.Until(() => synced, 15000));
            Assert.True(link.Unit<Dsu>().IsSynced);
            // The check reads the simulator's log of received frames, so it confirms what the
            // program actually sent, not only its own state.
            Assert.Contains(link.Simulator.Received, r => r.JumpLevel == 0x20 && r.Command == 8 && r.Payload[0] == 1);
        }

        [Fact]
        public async Task AUnitThatStopsAnsweringIsMarkedOffline()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>()?.Status.HasFlag(UnitStatus.Online) == true));
            var mat = link.Unit<IrMatUnit>();

            // The simulated mat keeps its connection but stops answering.
            link.SimMat.Silent = true;

            // Offline is no flag of its own (0): every flag is cleared.
            Assert.True(await UnitLink.Until(() => mat.Status.Flags == UnitStatus.Offline && !mat.Connected, 10000));
        }

        [Fact]
        public async Task KeepAliveIsSentToTheDsuAndAcknowledged()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));

            // The keep-alive is sent directly; the check below finds the matching frame in the
            // simulator's received log.
            link.Unit<Dsu>().SendDummyCommand();

            Assert.True(await UnitLink.Until(() => link.Simulator.Received.Any(r => r.JumpLevel == 0x20 && r.Command == 3 && r.Payload.SequenceEqual(new byte[] { 0, 0xAA }))));
        }

        [Fact]
        public async Task OldFirmwareRaisesUnitUpdateRequired()
        {
            // Mat firmware 150 is low enough to trigger the update event; the same value is
            // expected back as Current.
            using var link = await new UnitLink(matFirmware: 150).StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>() != null));
            (IUnit Unit, int Current, int Required)? update = null;
            // The startup check ran before this handler existed, which is why the test re-enrolls
            // the mat below.
            link.NetProxy.UnitUpdateRequired += (unit, current, required) => update = (unit, current, required);

            // Asked to register again (Unit.NewEnroll, which nothing in the tree calls: the screens
            // are not in it), the mat is checked once more while the test listens.
            Unit.NewEnroll(link.Unit<IrMatUnit>().MlSocket, 1);

            Assert.True(await UnitLink.Until(() => update != null));
            Assert.IsType<IrMatUnit>(update.Value.Unit);
            Assert.Equal(150, update.Value.Current);
        }

        [Fact]
        public async Task RawDataOnAnImuThatDoesNotConfirmItIsAskedForAgainAndThenStarted()
        {
            using var link = new UnitLink();
            // The IMU is added before StartAsync, so AllStored, which compares against
            // Simulator.Units, also waits for it.
            link.Simulator.AddUnit("Imu", 4, 0, 3);
            await link.StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<ImuUnit>()?.Status.HasFlag(UnitStatus.Online) == true));

            // The simulator's received log is copied with ToList before counting it in the check
            // below.
            link.Unit<ImuUnit>().ToggleRawData(true, false);

            // The simulated IMU acknowledges each command but never confirms raw mode: the setup
            // is asked for three times, then the data is started (a wired unit sends only the
            // transmit mode, raw, each time).
            Assert.True(await UnitLink.Until(() => link.Simulator.Received.ToList()
                .Count(r => r.JumpLevel == 3 && r.Command == 7 && r.Payload[3] == 4) == 4));
        }

        [Fact]
        public async Task PayloadsAddedFromSeveralThreadsAreEachTakenOnce()
        {
            using var link = await new UnitLink().StartAsync();
            // StartAsync has already waited for every unit to be stored, so the mat is present
            // without another wait.
            var mat = link.Unit<IrMatUnit>();

            // 20000 adds from parallel threads; the buffer draining to zero means no payload is
            // left behind.
            Parallel.For(0, 20000, i => mat.AddNewData(0, new byte[] { 0, 0 }, false));

            Assert.True(await UnitLink.Until(() => mat.DataBuffer.Count == 0));
        }

        [Fact]
        public async Task AFrameWithABadCrcIsCountedAsADataErrorAndTheLinkGoesOn()
        {
            using var link = await new UnitLink().StartAsync();
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>() != null));
            // The counter may already be nonzero, so the check compares against this baseline.
            var errors = link.Settings.DataErrors;

            link.Simulator.SendCorruptFrame();

            // Exactly one more error is expected: the corrupt frame is counted once.
            Assert.True(await UnitLink.Until(() => link.Settings.DataErrors == errors + 1));
            // A fresh status round trip after the bad frame shows the link still answers.
            link.SimDsu.BatteryMillivolts = 6900;
            link.Unit<Dsu>().GetStatus(true, false);
            Assert.True(await UnitLink.Until(() => link.Unit<Dsu>().Battery == 6.9f));
        }
    }
}
