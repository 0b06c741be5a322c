/*
 * Base class that puts each test on a freshly reset host. The constructor clears the data store,
 * resets the form runtime, and reloads the metadata and the demo data file. The static helpers
 * open forms, bills and lists through FormRuntime and read back its pages and log. Parallel runs
 * are turned off for the assembly because all of this state is static and shared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.IBPM.PlugIn.Helper;
using Kingdee.BOS.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>Each test starts on a fresh host with the project's metadata and the example's data file, as the example does.</summary>
    public abstract class RuntimeTest
    {
        protected RuntimeTest()
        {
            // Forces the plug-in assembly to load before the runtime is reset and the metadata is
            // read.
            typeof(ActionHelper).Assembly.GetTypes();
            // Stored data is cleared before the metadata and demo file are loaded again, so each
            // test starts from the same rows.
            DataStore.Clear();
            FormRuntime.Reset();
            MetadataStore.LoadDefault();
            MetadataStore.LoadFile(Path.Combine(System.AppContext.BaseDirectory, "data", "demo.json"));
        }

        protected static List<string> Log => FormRuntime.Log;

        protected static DynamicFormView Open(string formId, params (string Key, string Value)[] customParams)
        {
            return FormRuntime.Open(With(new DynamicFormShowParameter { FormId = formId }, customParams));
        }

        protected static BillView OpenBill(string formId, string pk = null, params (string Key, string Value)[] customParams)
        {
            return (BillView)FormRuntime.Open(With(new BillShowParameter { FormId = formId, PKey = pk }, customParams));
        }

        protected static ListView OpenList(string formId)
        {
            return (ListView)FormRuntime.Open(new ListShowParameter { FormId = formId });
        }

        /// <summary>The last open page of that form.</summary>
        protected static DynamicFormView Page(string formId)
        {
            // Pages are ordered by Sequence, so the most recently opened page of the form wins.
            // Returns null when no page of that form is open.
            return FormRuntime.Pages.Values.Where(v => v.OpenParameter.FormId == formId).OrderBy(v => v.Sequence).LastOrDefault();
        }

        /// <summary>
        /// Errors are the log lines that begin with "error", such as the error messages the forms
        /// log.
        /// </summary>
        protected static IEnumerable<string> Errors => Log.Where(l => l.StartsWith("error"));

        /// <summary>
        /// Copies each key and value into CustomParams, where a later duplicate key overwrites an
        /// earlier one, and returns the same parameter object.
        /// </summary>
        private static FormShowParameter With(FormShowParameter p, (string Key, string Value)[] customParams)
        {
            foreach (var (key, value) in customParams)
            {
                p.CustomParams[key] = value;
            }
            return p;
        }
    }
}
