/*
 * Declares the XPO flavour of the audit trail module. It exports the XPO audit entity types and
 * requires the system, audit trail and QuareRix modules. Once application setup completes, it
 * supplies XPOAuditDataItemPersistentStorage as the audit storage if none is set.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.AuditTrail;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.BaseImpl;
using QuareRix.Module;
using System;
using System.Linq;

namespace QuareRix.AuditTrail.Xpo
{
	public sealed class QuareRixAuditTrailModuleXpo : ModuleBase
	{
		public QuareRixAuditTrailModuleXpo()
		{
			AdditionalExportedTypes.Add(typeof(BaseObject));
			AdditionalExportedTypes.Add(typeof(AuditDataItemPersistent));
			AdditionalExportedTypes.Add(typeof(AuditedObjectWeakReference));
			RequiredModuleTypes.Add(typeof(SystemModule));
			RequiredModuleTypes.Add(typeof(AuditTrailModule));
			RequiredModuleTypes.Add(typeof(QuareRixModule));
			RequiredModuleTypes.Add(typeof(QuareRixAuditTrailModule));
		}
		public override void Setup(XafApplication application)
		{
			base.Setup(application);
			application.SetupComplete += Application_SetupComplete;
		}

		private void Application_SetupComplete(object sender, EventArgs e)
		{
			var module = Application.Modules.FindModule<QuareRixAuditTrailModule>();
			if (module != null)
			{
				// A storage type already set elsewhere is kept, so the XPO one is only a default.
				module.AuditTrailStorageType = module.AuditTrailStorageType ??
					 typeof(Utils.XPOAuditDataItemPersistentStorage);
			}
		}

		public static QuareRixAuditTrailModuleXpo FindModule(ModuleList modules)
		{
			// Returns null when the module is not in the list.
			return (QuareRixAuditTrailModuleXpo)modules.FirstOrDefault(x => x.GetType() == typeof(QuareRixAuditTrailModuleXpo));
		}
	}
}
