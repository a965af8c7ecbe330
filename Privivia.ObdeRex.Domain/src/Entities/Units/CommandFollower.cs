/*
 * Resends one command to a unit once per second until the ticks run out or the unit goes offline.
 * The owner sets Command, Data, SendDataAction and both unit references, then calls Activate. Each
 * tick checks both units, resends through the sending unit and rearms the timer. Going offline,
 * seen by a tick or by the sending unit's status event, removes this follower, and Dispose stops
 * the timer and drops the units.
 */
using System;
using System.Timers;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public class CommandFollower : IDisposable
    {
        /// <summary>
        /// One-shot 1000 ms timer. With AutoReset off, each tick must rearm it, so any tick that
        /// returns without rearming ends the loop.
        /// </summary>
        private Timer _timer = new Timer(1000) { AutoReset = false };
        private Unit? _unit;

        /// <summary>
        /// Counts down once per tick before any check. From 3, the ticks leaving 2 and 1 resend and
        /// the tick reaching 0 removes the follower, so there are at most two resends.
        /// </summary>
        private int _retries = 3;

        internal int Number { get; set; }
        internal int Command { get; set; }
        internal byte[]? Data { get; set; }

        internal Unit? UnitToSendData
        {
            get { return _unit; }
            set
            {
                _unit = value;
                if (value != null)
                    _unit!.PropertyChanged += UnitOnPropertyChanged;
            }
        }

        internal Unit? UnitWithCollection { get; set; }
        internal Action<int, byte[]?>? SendDataAction { get; set; } = default!;

        internal void Activate()
        {
            _timer.Elapsed += OnTimedEvent;
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Stop();
            if (UnitToSendData != null)
                UnitToSendData.PropertyChanged -= UnitOnPropertyChanged;
            UnitToSendData = null;
            UnitWithCollection = null;
        }

        private void UnitOnPropertyChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (UnitToSendData != null && e.PropertyName == nameof(UnitToSendData.Status) &&
                !UnitToSendData.Status.HasFlag(UnitStatus.Online))
            {
                UnitToSendData?.RemoveCommandFollower(this);
            }
        }

        private void OnTimedEvent(object? sender, ElapsedEventArgs e)
        {
            _retries--;

            if (UnitToSendData == null || UnitWithCollection == null)
            {
                return;
            }

            if (UnitWithCollection.NoCommandFollowers)
            {
                if (UnitToSendData.NoCommandFollowers)
                    Dispose();
                return;
            }

            if (_retries == 0)
            {
                UnitWithCollection?.RemoveCommandFollower(this);
                return;
            }

            if (!UnitToSendData.Status.HasFlag(UnitStatus.Online))
            {
                UnitWithCollection?.RemoveCommandFollower(this);
                return;
            }
            if (UnitToSendData.Status.HasFlag(UnitStatus.OutOfRange))
            {
                // Undoes this tick's decrement so out-of-range time does not use up retries, then
                // waits another second.
                _retries++;
                _timer.Start();
                return;
            }

            UnitToSendData?.SendData(SendDataAction, Command, Data);
            _timer.Reset();
        }
    }
}
