// Stand-in for the Symbol EMDK barcode reader. Each line typed on standard input is one bar code.
// While a Read is pending the line fills its ReaderData, and ReadNotify and StatusNotify are
// raised on the thread that created the Reader, through the SynchronizationContext taken then.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Symbol.Barcode
{
    public enum ReaderDataTypes { Text }

    public enum ReaderDataLengths { MaximumLabel }

    public enum AIM_TYPE { AIM_TYPE_CONTINUOUS_READ }

    public enum States { DISABLED, IDLE, WAITING }

    public class BarcodeStatus
    {
        public States State;
    }

    public class Device
    {
        public string DeviceName;

        public Device(string deviceName)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        /// One device, or the comma-separated names in the SCANNER_DEVICES environment variable.
        /// </summary>
        public static Device[] AvailableDevices
        {
            get
            {
                string names = Environment.GetEnvironmentVariable("SCANNER_DEVICES");
                List<Device> devices = new List<Device>();
                foreach (string name in (string.IsNullOrEmpty(names) ? "SCN1:" : names).Split(','))
                {
                    if (name.Trim() != "")
                        devices.Add(new Device(name.Trim()));
                }
                return devices.ToArray();
            }
        }
    }

    public class ReaderData : IDisposable
    {
        public string Text = "";
        public string Source = "";
        public Results Result = Results.SUCCESS;
        public bool IsPending;

        /// <summary>
        /// Both arguments are ignored in this stub and Text is a plain string of any length,
        /// whereas the EMDK ReaderData sizes its buffer by the given type and length.
        /// </summary>
        public ReaderData(ReaderDataTypes type, ReaderDataLengths length)
        {
        }

        public void Dispose()
        {
        }
    }

    public class Reader : IDisposable
    {
        public class SuccessFeedback { public int BeepTime; public int BeepFrequency; }
        public class FeedbackParams { public SuccessFeedback Success = new SuccessFeedback(); }
        public class ReaderParams { public FeedbackParams Feedback = new FeedbackParams(); }
        public class LaserParams { public AIM_TYPE AimType; }
        public class SpecificParams { public LaserParams LaserSpecific = new LaserParams(); }
        public class ReaderParamsEx { public SpecificParams ReaderSpecific = new SpecificParams(); }

        public class ReaderInfo
        {
            public bool IsEnabled;
            public bool SoftTrigger;
        }

        public class ReaderActions
        {
            private readonly Reader reader;

            internal ReaderActions(Reader reader)
            {
                this.reader = reader;
            }

            public void Enable()
            {
                reader.Info.IsEnabled = true;
                reader.SetState(States.IDLE);
            }

            public void Disable()
            {
                reader.Cancel(false);
                reader.Info.IsEnabled = false;
                reader.SetState(States.DISABLED);
            }

            /// <summary>The parameters are only held: there is no hardware to send them to.</summary>
            public void SetParameters()
            {
            }

            public void Read(ReaderData data)
            {
                if (!reader.Info.IsEnabled)
                    throw new Symbol.Exceptions.InvalidRequestException("Reader not enabled");
                lock (Sync)
                {
                    data.IsPending = true;
                    reader.pendingData = data;
                    current = reader;
                    reader.SetState(States.WAITING);
                    Deliver();
                }
            }

            public void ToggleSoftTrigger()
            {
                reader.Info.SoftTrigger = !reader.Info.SoftTrigger;
            }

            /// <summary>
            /// Drops the reads not yet fetched, and returns the pending read through ReadNotify as
            /// SCNR_CANCELED.
            /// </summary>
            public void Flush()
            {
                reader.Cancel(true);
                if (reader.Info.IsEnabled)
                    reader.SetState(States.IDLE);
            }
        }

        private static readonly object Sync = new object();
        private static readonly Queue<string> lines = new Queue<string>();
        private static Thread inputThread;
        private static Reader current;

        public ReaderActions Actions;
        public ReaderInfo Info = new ReaderInfo();
        public ReaderParams Parameters = new ReaderParams();
        public ReaderParamsEx ReaderParameters = new ReaderParamsEx();
        public event EventHandler ReadNotify;
        public event EventHandler StatusNotify;

        private readonly string deviceName;
        private readonly SynchronizationContext context;
        private readonly Queue<ReaderData> readQueue = new Queue<ReaderData>();
        private readonly Queue<BarcodeStatus> statusQueue = new Queue<BarcodeStatus>();
        private ReaderData pendingData;
        private States state = States.DISABLED;

        public Reader() : this(Device.AvailableDevices[0])
        {
        }

        public Reader(Device device)
        {
            deviceName = device.DeviceName;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            Actions = new ReaderActions(this);
            lock (Sync)
            {
                if (inputThread == null || !inputThread.IsAlive)
                {
                    inputThread = new Thread(ReadInput);
                    inputThread.IsBackground = true;
                    inputThread.Start();
                }
            }
        }

        public ReaderData GetNextReaderData()
        {
            lock (Sync)
                return readQueue.Count > 0 ? readQueue.Dequeue() : null;
        }

        public BarcodeStatus GetNextStatus()
        {
            lock (Sync)
                return statusQueue.Count > 0 ? statusQueue.Dequeue() : new BarcodeStatus { State = state };
        }

        public void Dispose()
        {
            lock (Sync)
            {
                if (current == this)
                    current = null;
            }
        }

        /// <summary>Ends the pending read, as canceled when notify is set, and drops the reads not yet fetched.</summary>
        private void Cancel(bool notify)
        {
            lock (Sync)
            {
                readQueue.Clear();
                if (pendingData != null)
                {
                    pendingData.IsPending = false;
                    pendingData.Result = Results.SCNR_CANCELED;
                    if (notify)
                    {
                        readQueue.Enqueue(pendingData);
                        context.Post(delegate { Raise(ReadNotify, readQueue); }, null);
                    }
                }
                pendingData = null;
            }
        }

        private void SetState(States newState)
        {
            lock (Sync)
            {
                if (state == newState)
                    return;
                state = newState;
                statusQueue.Enqueue(new BarcodeStatus { State = newState });
            }
            context.Post(delegate { Raise(StatusNotify, statusQueue); }, null);
        }

        /// <summary>
        /// Raises the event while something is queued for it. With no handler attached, the
        /// oldest item is dropped, as nobody is listening for it.
        /// </summary>
        private void Raise<T>(EventHandler handler, Queue<T> queue)
        {
            lock (Sync)
            {
                if (queue.Count == 0)
                    return;
                if (handler == null)
                {
                    queue.Dequeue();
                    return;
                }
            }
            handler(this, EventArgs.Empty);
        }

        /// <summary>Gives the oldest typed line to the pending read, if there is one.</summary>
        private static void Deliver()
        {
            Reader reader = current;
            if (reader == null || reader.pendingData == null || lines.Count == 0)
                return;
            ReaderData data = reader.pendingData;
            reader.pendingData = null;
            data.Text = lines.Dequeue();
            data.Source = reader.deviceName;
            data.Result = Results.SUCCESS;
            data.IsPending = false;
            reader.readQueue.Enqueue(data);
            reader.SetState(States.IDLE);
            reader.context.Post(delegate { reader.Raise(reader.ReadNotify, reader.readQueue); }, null);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                lock (Sync)
                {
                    lines.Enqueue(line.Trim());
                    Deliver();
                }
            }
        }
    }
}
