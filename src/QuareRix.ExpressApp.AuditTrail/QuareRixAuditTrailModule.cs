/*
 * Registers the audit trail module, adds audit trail options to the application model, and builds
 * storage instances. The storage type comes from AuditTrailStorageType, which a
 * data-layer-specific module must set. Every GetAuditTrailStorage call creates and initializes a
 * new storage over the given or a new object space. Callers own that storage and dispose it.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.Module;
using QuareRix.Module.Interfaces.Model;
using System;
using System.Linq;

namespace QuareRix.AuditTrail
{
    public sealed class QuareRixAuditTrailModule : ModuleBase
    {
        /// <summary>
        /// Must name a type that implements IAuditTrailStorage and has a parameterless constructor.
        /// </summary>
        public Type AuditTrailStorageType { get; set; }

        public QuareRixAuditTrailModule()
        {
            RequiredModuleTypes.Add(typeof(SystemModule));
            RequiredModuleTypes.Add(typeof(QuareRixModule));
        }

        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders)
        {
            base.ExtendModelInterfaces(extenders);
            extenders.Add<IModelOptions, IModelAuditTrailOptions>();
        }

        public static QuareRixAuditTrailModule FindModule(ModuleList modules)
        {
            // Matches the exact type and returns null when the module is not loaded.
            return (QuareRixAuditTrailModule)modules.FirstOrDefault(x => x.GetType() == typeof(QuareRixAuditTrailModule));
        }

        public  IAuditTrailStorage GetAuditTrailStorage(IObjectSpace? objectspace)
        {
            // Fails early with a user-facing message rather than a cast or activation error
            // further down.
            if (AuditTrailStorageType == null || AuditTrailStorageType.GetInterface(typeof(IAuditTrailStorage).FullName) == null)
            {
                throw new UserFriendlyException("The AuditTrailStorageType has not been set correctly in the QuareRixAuditTrailModule. You must add the EF or XPO specific module to your application for this functionality to work.");
            }

            if (objectspace == null)
            {
                // With no object space given, it creates one for AuditDataRecord.
                objectspace = this.Application.CreateObjectSpace<AuditDataRecord>();
            }

            var compositeObjectSpace = objectspace as CompositeObjectSpace;
            // A composite object space with no additional spaces yet gets them filled, so the
            // storage can reach objects beyond its primary space.
            if (compositeObjectSpace != null && compositeObjectSpace.AdditionalObjectSpaces.Count == 0)
            {
                compositeObjectSpace.PopulateAdditionalObjectSpaces(this.Application);
            }

            IAuditTrailStorage storage = (IAuditTrailStorage)Activator.CreateInstance(AuditTrailStorageType);
            storage.Initialize(objectspace);

            return storage;
        }
    }
}
