/*
 * Finds the modules that supply update scripts, runs each script at most once and records every
 * run as an UpdateScriptResult. The module's Updater calls the before- and after-schema methods
 * during a database update. Initialize, run once application setup is complete, fills the provider
 * list and hooks logon so PostLogin scripts run after each logon. Scripts run in CreatedDate order
 * and are skipped when a record with the same UpdateID exists. Each record is committed right
 * after its script runs, so a later failure leaves earlier records in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using QuareRix.UpdateScripts.Module.BusinessObjects;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using QuareRix.UpdateScripts.Interfaces;

namespace QuareRix.UpdateScripts.Utils
{
    public class UpdateScriptManager
    {
        /// <summary>
        /// Filled by Initialize; while it is empty, the update methods run no scripts.
        /// </summary>
        private List<IUpdateScriptProvider> providers = new List<IUpdateScriptProvider>();
        /// <summary>
        /// When false, both update methods return at once while a debugger is attached.
        /// </summary>
        public bool UpdateWhenDebugging { get; set; } = true;
        /// <summary>
        /// Handlers may overwrite the connection-based answer in DatabaseExists; only the
        /// pre-schema path consults it.
        /// </summary>
        public event EventHandler<DatabaseExistsEventArgs> CheckIfDatabaseExists;

        /// <summary>
        /// Returns null when the list is null or holds no QuareRixUpdateScriptsModuleXpo.
        /// </summary>
        public static UpdateScriptManager GetInstance(ModuleList modules)
        {
            return (modules?.FirstOrDefault(x => x is Xpo.QuareRixUpdateScriptsModuleXpo) as Xpo.QuareRixUpdateScriptsModuleXpo)?.UpdateScriptManager;
        }

        public void Initialize(XafApplication application)
        {
            providers.Clear();
            // Keeps only the modules whose type implements IUpdateScriptProvider, matched by the
            // interface's full name.
            providers.AddRange(application.Modules.Where(x => x.GetType().GetInterface(typeof(IUpdateScriptProvider).FullName) != null).OfType<IUpdateScriptProvider>());
            // Unsubscribing first keeps repeated Initialize calls from attaching the handler
            // twice.
            application.LoggedOn -= Application_LoggedOn;
            application.LoggedOn += Application_LoggedOn;
        }

        private void Application_LoggedOn(object sender, LogonEventArgs e)
        {
            using IObjectSpace space = ((XafApplication)sender).CreateObjectSpace(typeof(UpdateScriptResult));
            // No database version is passed, so PostLogin scripts receive null. They come from
            // reflection over each provider's assembly, not from the provider methods.
            UpdateDatabaseAfterUpdateSchema(space, null, IUpdateScriptType.PostLogin);
        }

        public void UpdateDatabaseBeforeUpdateSchema(IObjectSpace space, Version currentDBVersion)
        {
            if (!UpdateWhenDebugging && System.Diagnostics.Debugger.IsAttached)
                return;
            // Skips everything when the result type is not part of the object space, since no run
            // could be recorded.
            if (space.CanInstantiate(typeof(UpdateScriptResult)) == false)
                return;
            // Pre-schema scripts run only when DatabaseExists reports true.
            if (DatabaseExists(space, currentDBVersion))
            {
                //execute
                foreach (IUpdateScript script in providers.SelectMany(x => x.GetPreUpdateScripts()).ToList().OrderBy(x => x.CreatedDate))
                {
                    // A stored record with this UpdateID means the script already ran, whatever
                    // its result. Of two scripts that share an UpdateID, only the earlier-dated
                    // one runs.
                    var scriptResult = space.FindObject<UpdateScriptResult>(new BinaryOperator("UpdateID", script.UpdateID));
                    if (scriptResult == null)
                    {
                        scriptResult = space.CreateObject<UpdateScriptResult>();
                        scriptResult.UpdateID = script.UpdateID;
                        scriptResult.UpdateDescription = script.Description;
                        scriptResult.CreatedDate = script.CreatedDate;
                        // Local time, set before Run, so it marks the start of the run.
                        scriptResult.RunOn = DateTime.Now;
                        try
                        {
                            scriptResult.Result = script.Run(space, currentDBVersion);
                        }
                        catch (Exception ex)
                        {
                            // A throwing script is still recorded with its exception chain, so it
                            // will not run again.
                            scriptResult.Result = GetFullExceptionText(ex);
                        }
                        // Committing per script saves the record, together with any changes the
                        // script made in the same object space, before the next script starts.
                        space.CommitChanges();
                    }
                }
            }
        }
        public void UpdateDatabaseAfterUpdateSchema(IObjectSpace space, Version currentDBVersion, IUpdateScriptType scriptType = IUpdateScriptType.PostUpdate)
        {
            if (!UpdateWhenDebugging && System.Diagnostics.Debugger.IsAttached)
                return;
            if (space.CanInstantiate(typeof(UpdateScriptResult)) == false)
                return;
            // For PostLogin, scripts come from reflecting over each provider's assembly and are
            // filtered by type; otherwise they come from GetPostUpdateScripts. Two providers in
            // one assembly yield the same reflected scripts twice, and the UpdateID check runs
            // them once.
            foreach (IUpdateScript script in providers.SelectMany(x => (scriptType == IUpdateScriptType.PostLogin ? FindUpdateScriptsInAssembly(x.GetType().Assembly, scriptType) : x.GetPostUpdateScripts())).ToList().OrderBy(x => x.CreatedDate))
            {
                var scriptResult = space.FindObject<UpdateScriptResult>(new BinaryOperator("UpdateID", script.UpdateID));
                if (scriptResult == null)
                {
                    scriptResult = space.CreateObject<UpdateScriptResult>();
                    scriptResult.UpdateID = script.UpdateID;
                    scriptResult.UpdateDescription = script.Description;
                    scriptResult.CreatedDate = script.CreatedDate;
                    scriptResult.RunOn = DateTime.Now;
                    try
                    {
                        scriptResult.Result = script.Run(space, currentDBVersion);
                    }
                    catch (Exception ex)
                    {
                        scriptResult.Result = GetFullExceptionText(ex);
                    }
                    space.CommitChanges();
                }
            }
        }
        protected bool DatabaseExists(IObjectSpace space, Version currentDBVersion)
        {

            // Starts from the object space's connection state; the handlers are invoked in turn,
            // each can change the answer, and the last write wins.
            var args = new DatabaseExistsEventArgs() { DatabaseExists = space.IsConnected };
            if (CheckIfDatabaseExists != null)
            {
                CheckIfDatabaseExists.Invoke(this, args);
            }
            return args.DatabaseExists;
        }

        protected string GetFullExceptionText(Exception ex)
        {
            var sb = new StringBuilder();
            var indent = "";
            Exception currentException = ex;
            // Walks the InnerException chain, adding one tab per level. For example, an exception
            // wrapping one inner exception yields the outer message and stack with no indent, then
            // the inner ones with one tab.
            while (currentException != null)
            {
                sb.AppendLine(indent + currentException.Message);
                sb.AppendLine(indent + currentException.StackTrace);
                currentException = currentException.InnerException;
                indent += "\t";
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the newest CreatedDate among stored results, or DateTime.MinValue after logging
        /// the error if the query throws.
        /// </summary>
        protected DateTime GetLastUpdate(IObjectSpace space)
        {
            try
            {
                return space.GetObjectsQuery<UpdateScriptResult>().Max(x => x.CreatedDate);
            }
            catch (Exception ex)
            {
                Tracing.Tracer.LogError(ex);
                return DateTime.MinValue;
            }

        }
        public List<IUpdateScript> FindUpdateScriptsInAssembly(Assembly assembly,IUpdateScriptType scriptType)
        {
            // Instantiates every concrete class implementing IUpdateScript through its
            // parameterless constructor. It then keeps those whose ScriptType equals the request
            // or is Undefined; asking for Undefined keeps them all.
            return assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract && x.GetInterface(typeof(IUpdateScript).FullName) != null).Select(x => (IUpdateScript)Activator.CreateInstance(x)).Where(x => x.ScriptType == scriptType || x.ScriptType == IUpdateScriptType.Undefined || scriptType == IUpdateScriptType.Undefined).ToList();
        }
    }
    public class DatabaseExistsEventArgs : EventArgs
    {
        public bool DatabaseExists { get; set; }
    }
}
