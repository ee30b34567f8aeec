/*
 * Runs a background loop that serves queued device requests first and otherwise polls the device
 * about once a second, passing each good reading on. The loop and StopPolling share the _isPolling
 * flag and a reset event: StopPolling creates the event, clears the flag, then waits until the
 * loop sets the event on its way out. ShutDown stops polling before disconnecting and ending
 * discovery.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using DalroNia.Common.Reports;
using DalroNia.Models.Bluetooth;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Droid.Bluetooth
{
    public partial class BluetoothService
    {
        /// <summary>
        /// Pause between loop passes, in milliseconds; since one queued step runs per pass, a
        /// four-step report spans at least three of these pauses.
        /// </summary>
        private const int PollTimerPeriod = 250;
        /// <summary>
        /// Minimum gap between routine polls, in milliseconds; elsewhere it also multiplies the
        /// timeout preference into milliseconds and sets the pause after Exit.
        /// </summary>
        private const int PollRate = 1000;
        private bool _isPolling;
        private ManualResetEventSlim _stopPollingResetEvent;
        private CancellationTokenSource _autoDisconnectCancellationTokenSource;

        public void StartPolling()
        {
            Task.Run(async () =>
            {
                // MinValue makes the gap exceed PollRate on the first pass, so polling starts at
                // once.
                var lastPoll = DateTime.MinValue;
                _isPolling = true;
                while (_isPolling)
                {
                    // A queued step takes the whole pass; routine polling resumes only when the
                    // queue is empty.
                    if (!await ProcessEvent())
                    {
                        if ((DateTime.Now - lastPoll).TotalMilliseconds > PollRate)
                        {
                            if (await _dalroNia.PollDevice() == COMMS_STATUS.COMMS_OK)
                            {
                                var readings = _dalroNia.Readings;
                                OnReadingsChange(readings);
                            }

                            // Set even after a failed poll, so the next attempt waits PollRate
                            // instead of running on the next pass.
                            lastPoll = DateTime.Now;
                        }
                    }

                    if (_isPolling)
                    {
                        await Task.Delay(PollTimerPeriod);
                    }
                }

                // Releases StopPolling, which creates the event before it ends the loop.
                _stopPollingResetEvent?.Set();
            });
        }

        public async Task StopPolling()
        {
            if (!_isPolling) return;

            // Created before the flag is cleared, so the loop that sees the flag and exits finds it
            // to set; that can take up to one PollTimerPeriod plus a device call.
            _stopPollingResetEvent = new ManualResetEventSlim(false);
            _isPolling = false;

            // The wait runs on a pool thread, so the caller is not blocked while the loop
            // finishes.
            await Task.Run(() => { _stopPollingResetEvent.Wait(); });
        }

        public async Task ShutDown()
        {
            // Stopping first keeps the loop off the device while Disconnect sends Exit and closes
            // the socket.
            await StopPolling();
            await Disconnect();
            StopDiscovery();
        }
    }
}
