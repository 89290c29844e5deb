// Stand-in for the Matcha.BackgroundService package: runs each periodic task added, in the background,
// every Interval, until its StartJob returns false.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matcha.BackgroundService
{
    public interface IPeriodicTask
    {
        TimeSpan Interval { get; set; }

        Task<bool> StartJob();
    }

    public static class BackgroundAggregatorService
    {
        private static readonly List<Func<IPeriodicTask>> waiting = new List<Func<IPeriodicTask>>();

        public static void Add(Func<IPeriodicTask> task)
        {
            lock (waiting) waiting.Add(task);
        }

        // Starts every task added since the last start
        public static void StartBackgroundService()
        {
            lock (waiting)
            {
                foreach (var task in waiting)
                    Task.Run(() => Run(task()));
                waiting.Clear();
            }
        }

        private static async Task Run(IPeriodicTask task)
        {
            bool again = true;
            while (again)
            {
                await Task.Delay(task.Interval);
                try
                {
                    again = await task.StartJob();
                }
                catch (Exception)
                {
                    // A run that fails is skipped; the next one comes after the interval
                }
            }
        }
    }
}
