using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;

namespace IxraVik
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new TransferService());
        }
    }

    /// <summary>
    /// The service: on start it makes ClassJson and runs its jobs on a timer.
    /// </summary>
    public class TransferService : ServiceBase
    {
        private const double CycleMilliseconds = 10000;
        private ClassJson classJson;
        private Timer timer;

        public TransferService()
        {
            ServiceName = "IxraVik";
        }

        protected override void OnStart(string[] args)
        {
            classJson = new ClassJson();
            timer = new Timer(CycleMilliseconds);
            timer.Elapsed += RunCycle;
            timer.Start();
        }

        /// <summary>
        /// One cycle: the transfer, then the notifications when the settings ask for them, each
        /// failure logged through WriteLogEntry; the service's own event log records the cycle. A
        /// cycle still running makes the next one wait.
        /// </summary>
        private void RunCycle(object sender, ElapsedEventArgs e)
        {
            lock (classJson)
            {
                try
                {
                    classJson.Start();
                }
                catch (Exception ex)
                {
                    ClassJson.WriteLogEntry("Start: " + ex.Message, EventLogEntryType.Error);
                }

                if (classJson.info.Notify)
                {
                    try
                    {
                        classJson.Notifitication();
                    }
                    catch (Exception ex)
                    {
                        ClassJson.WriteLogEntry("Notifitication: " + ex.Message, EventLogEntryType.Error);
                    }
                }
                EventLog.WriteEntry("Transfer cycle ran.", EventLogEntryType.Information);
            }
        }

        protected override void OnStop()
        {
            timer.Stop();
            classJson.sqlserverdal.Dispose();
        }
    }
}
