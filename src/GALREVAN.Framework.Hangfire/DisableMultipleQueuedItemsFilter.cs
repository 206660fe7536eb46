using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Cancels the creation of a job while a run of the same method with the same arguments is
    /// queued or running. The mark is kept in Hangfire's storage from creation until that run
    /// ends, failed or not.
    /// </summary>
    public class DisableMultipleQueuedItemsFilter : JobFilterAttribute, IClientFilter, IServerFilter
    {
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);

        public void OnCreating(CreatingContext filterContext)
        {
            var key = GetFingerprintKey(filterContext.Job);
            using (filterContext.Connection.AcquireDistributedLock(key + ":lock", LockTimeout))
            {
                var fingerprint = filterContext.Connection.GetAllEntriesFromHash(key);
                if (fingerprint != null && fingerprint.ContainsKey("Timestamp"))
                {
                    filterContext.Canceled = true;
                    return;
                }
                filterContext.Connection.SetRangeInHash(key, new Dictionary<string, string> { { "Timestamp", DateTime.UtcNow.ToString("o") } });
            }
        }

        public void OnCreated(CreatedContext filterContext)
        {
        }

        public void OnPerforming(PerformingContext filterContext)
        {
        }

        public void OnPerformed(PerformedContext filterContext)
        {
            var key = GetFingerprintKey(filterContext.BackgroundJob.Job);
            using (filterContext.Connection.AcquireDistributedLock(key + ":lock", LockTimeout))
            using (var transaction = filterContext.Connection.CreateWriteTransaction())
            {
                transaction.RemoveHash(key);
                transaction.Commit();
            }
        }

        private static string GetFingerprintKey(Job job)
        {
            return $"fingerprint:{job.Type.FullName}.{job.Method.Name}:{JsonConvert.SerializeObject(job.Args)}";
        }
    }
}
