// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Categories (from the data file), scheduled jobs with their kept log, the content security
// repository and the service locator.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.StandIn;

namespace EPiServer.DataAbstraction
{
    public class Category
    {
        internal static readonly Dictionary<int, Category> All = new Dictionary<int, Category>();
        internal const int RootId = 1;

        internal Category(int id, string name, string description, Category parent)
        {
            ID = id; Name = name; Description = description; Parent = parent;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string LocalizedDescription => string.IsNullOrEmpty(Description) ? Name : Description;
        // The parent category; the root's is null.
        public Category Parent { get; private set; }

        // The category with the ID, or null.
        public static Category Find(int id) { lock (All) { Category c; return All.TryGetValue(id, out c) ? c : null; } }
        public static Category GetRoot() => Find(RootId);
    }

    // A scheduled job, known by its method, type and assembly, with the log of its runs.
    public class ScheduledJob
    {
        static readonly Dictionary<string, ScheduledJob> _jobs = new Dictionary<string, ScheduledJob>();
        internal readonly List<object[]> Log = new List<object[]>(); // Status, Exec, Text

        ScheduledJob(string methodName, string typeName, string assemblyName)
        {
            MethodName = methodName; TypeName = typeName; AssemblyName = assemblyName; Name = typeName;
        }

        internal string MethodName { get; private set; }
        internal string TypeName { get; private set; }
        internal string AssemblyName { get; private set; }
        internal string Name { get; set; }

        // The job of that method, type and assembly (the same one on each call).
        public static ScheduledJob Load(string methodName, string typeName, string assemblyName)
        {
            string key = methodName + "|" + typeName + "|" + assemblyName;
            lock (_jobs)
            {
                ScheduledJob job;
                if (!_jobs.TryGetValue(key, out job)) _jobs[key] = job = new ScheduledJob(methodName, typeName, assemblyName);
                return job;
            }
        }

        internal static List<ScheduledJob> List() { lock (_jobs) return _jobs.Values.ToList(); }

        // The runs so far: Status (int, 0 = OK, 1 = failed), Exec (DateTime), Text (string).
        public DataTable LoadLog()
        {
            var table = new DataTable("ScheduledJobLog");
            table.Columns.Add("Status", typeof(int));
            table.Columns.Add("Exec", typeof(DateTime));
            table.Columns.Add("Text", typeof(string));
            lock (Log) foreach (var row in Log) table.Rows.Add(row);
            return table;
        }

        internal void AddLog(int status, DateTime exec, string text) { lock (Log) Log.Add(new object[] { status, exec, text }); }
    }

    public interface IContentSecurityRepository
    {
        event EventHandler<ContentSecurityEventArg> ContentSecuritySaved;
    }
}

namespace EPiServer.ServiceLocation
{
    // Hands out the CMS's services: the DataFactory (IContentRepository) and CmsSecurityRepository (IContentSecurityRepository).
    public class ServiceLocator
    {
        static readonly ServiceLocator _current = new ServiceLocator();
        public static ServiceLocator Current => _current;

        public IEnumerable<T> GetAllInstances<T>() => new object[] { DataFactory.Instance, CmsSecurityRepository.Instance }.OfType<T>().ToList();

        public T GetInstance<T>()
        {
            foreach (var service in GetAllInstances<T>()) return service;
            throw new InvalidOperationException("No service registered for " + typeof(T).FullName);
        }
    }
}
