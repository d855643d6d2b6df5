using System;

namespace till.runtime {
    public class DebugFlags {
        public static bool Enabled = true;
        public static bool KeepRunning = false;
        public static bool LogEnabled = false;
        public static bool TraceEnabled = false;
        public static bool VerboseEnabled = false;
        public static bool StrictMode = false;
        public static bool ProfilingEnabled = false;
    }

    class IdleTimer {
        readonly System.Windows.Forms.Timer pollTimer;
        readonly System.Windows.Forms.Timer delayTimer;
        readonly DelayCallback onDelay;

        delegate void DelayCallback(double seconds);

        internal IdleTimer() {
            onDelay = (seconds) => {
                if (seconds <= 0)
                    return;

                delayTimer.Interval = Math.Max(1, (int)(955 * seconds));
                delayTimer.Start();
            };

            pollTimer = new System.Windows.Forms.Timer {Interval = 100 };
            pollTimer.Tick += delegate {
                if (NetworkState.NetActive == false)
                    return;
                
                NetworkState.NetActive = false;
                if (NetworkState.GetFlag(0)) {
                    StopTimers();
                    if (DebugFlags.KeepRunning == false)
                        System.Windows.Forms.Application.Exit();
                }
                else if (NetworkState.GetFlag(30)) {
                    onDelay(
                        NetworkState.GetNumber(31)
                    );
                }
            };
            delayTimer = new System.Windows.Forms.Timer();
            delayTimer.Tick += delegate {
                delayTimer.Stop();
                NetworkState.ClearFlag(30);
            };
        }

        internal void StopTimers() {
            pollTimer.Stop();
            delayTimer.Stop();
        }

        internal void StartTimers() => pollTimer.Start();
        internal void Shutdown() => StopTimers();
    }
}
