// Stand-in for the Middle Tier Application Server program: server-side application, database update, data file (plain replacement, see README).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo.DB;
using QuareRix.UpdateScripts.Module.BusinessObjects;

namespace MiddleTierServer
{
    public static class ServerHost
    {
        // The client's module chain (Program.cs of ixvenia.Win) without its Windows Forms UI modules.
        static readonly Type[] ModuleTypes =
        {
            typeof(DevExpress.ExpressApp.Chart.ChartModule), typeof(DevExpress.ExpressApp.CloneObject.CloneObjectModule),
            typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule), typeof(DevExpress.ExpressApp.Dashboards.DashboardsModule),
            typeof(DevExpress.ExpressApp.FileAttachments.FileAttachmentsModule), typeof(DevExpress.ExpressApp.Notifications.NotificationsModule),
            typeof(DevExpress.ExpressApp.Office.OfficeModule), typeof(DevExpress.ExpressApp.PivotGrid.PivotGridModule),
            typeof(DevExpress.ExpressApp.ReportsV2.ReportsModuleV2), typeof(DevExpress.ExpressApp.Scheduler.SchedulerModuleBase),
            typeof(DevExpress.ExpressApp.StateMachine.StateMachineModule), typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase),
            typeof(DevExpress.ExpressApp.Validation.ValidationModule), typeof(DevExpress.ExpressApp.ViewVariantsModule.ViewVariantsModule),
            typeof(ixvenia.Module.ixveniaModule), typeof(QuareRix.AuditTrail.Xpo.QuareRixAuditTrailModuleXpo)
        };

        public static XafApplication CreateApplication(InMemoryDataStore store)
        {
            var application = new XafApplication { ApplicationName = "ixvenia Middle Tier" };
            foreach (var type in ModuleTypes) application.Modules.Add((ModuleBase)Activator.CreateInstance(type));
            application.ObjectSpaceProviders.Add(new XPObjectSpaceProvider(store, application.TypesInfo));
            application.ObjectSpaceProviders.Add(new NonPersistentObjectSpaceProvider(application.TypesInfo));
            var userType = typeof(ixvenia.Module.BusinessObjects.ApplicationUser);
            application.Security = new SecurityStrategyComplex(userType, typeof(PermissionPolicyRole),
                new AuthenticationStandard(userType, typeof(AuthenticationStandardLogonParameters)));
            application.Setup();
            return application;
        }

        // Loads the data file (when there is one), updates the database through every module's updaters and saves the file.
        public static XafApplication Start(DataFile data, bool update = true)
        {
            var application = CreateApplication(data.Store);
            data.Load();
            if (!update) return application;
            application.UpdateDatabase();
            data.Save();
            return application;
        }

        public static void Print(XafApplication application, InMemoryDataStore store, TextWriter output)
        {
            using (var os = application.CreateObjectSpace(typeof(UpdateScriptResult)))
                foreach (var r in os.GetObjects<UpdateScriptResult>().OrderBy(r => r.CreatedDate))
                    output.WriteLine($"UpdateScriptResult {r.CreatedDate:yyyy-MM-dd} {r.UpdateID} \"{r.UpdateDescription}\" run {r.RunOn:s}: {r.Result?.Split('\n')[0].Trim()}");
            var records = XDocument.Parse(store.ToXml()).Root.Elements("r")
                .Where(r => !r.Elements("v").Any(v => (string)v.Attribute("n") == "GCRecord" && (string)v.Attribute("t") != "Null"));
            foreach (var g in records.GroupBy(r => (string)r.Attribute("t")).OrderBy(g => g.Key))
                output.WriteLine($"{g.Count(),6} {g.Key}");
        }
    }

    internal static class Program
    {
        static int Main(string[] args)
        {
            string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            string urls = Arg("--urls") ?? ConfigurationManager.AppSettings["urls"];
            string dataFile = Arg("--data") ?? ConfigurationManager.AppSettings["data"];
            var data = new DataFile(new InMemoryDataStore(), dataFile);
            if (args.Contains("--print"))
            {
                ServerHost.Print(ServerHost.Start(data, false), data.Store, Console.Out);
                return 0;
            }
            var application = ServerHost.Start(data);
            var server = new ApiServer(application, data);
            server.Start(urls);
            Console.WriteLine($"MiddleTierServer listening on {urls} (data: {data.Path})");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
