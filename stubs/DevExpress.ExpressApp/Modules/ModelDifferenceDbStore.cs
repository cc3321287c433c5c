// Stand-in for XAF's ModelDifferenceDbStore: keeps the user's model differences as ModelDifference rows (plain replacement, see README).
using System;
using System.Linq;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.ExpressApp
{
    public class ModelDifferenceDbStore : ModelStoreBase
    {
        const string DefaultAspect = "";
        readonly XafApplication application;
        readonly Type modelDifferenceType;
        readonly bool isShared;
        readonly string contextId;

        public ModelDifferenceDbStore(XafApplication application, Type modelDifferenceType, bool isShared, string contextId)
        {
            this.application = application;
            this.modelDifferenceType = modelDifferenceType;
            this.isShared = isShared;
            this.contextId = contextId;
        }

        public override string Name => (isShared ? "Shared" : "User") + " model differences (" + contextId + ")";
        string UserId => isShared ? null : SecuritySystem.CurrentUserId?.ToString();

        public override void Load(ModelApplicationBase model)
        {
            var xml = Load();
            if (!string.IsNullOrEmpty(xml)) model.LoadDifferencesXml(xml);
        }

        public override void SaveDifference(ModelApplicationBase model) => Save(model.GetDifferencesXml());

        /// <summary>
        /// Only the default aspect is read and written, so the per-language aspects that XAF's
        /// store keeps are ignored.
        /// </summary>
        public string Load()
        {
            using (var objectSpace = application.CreateObjectSpace(modelDifferenceType))
                return Find(objectSpace)?.Aspects.FirstOrDefault(a => a.Name == DefaultAspect)?.Xml;
        }

        public void Save(string xml)
        {
            using (var objectSpace = application.CreateObjectSpace(modelDifferenceType))
            {
                var difference = Find(objectSpace);
                if (difference == null)
                {
                    difference = (ModelDifference)objectSpace.CreateObject(modelDifferenceType);
                    difference.UserId = UserId;
                    difference.ContextId = contextId;
                }
                var aspect = difference.Aspects.FirstOrDefault(a => a.Name == DefaultAspect);
                if (aspect == null)
                {
                    aspect = objectSpace.CreateObject<ModelDifferenceAspect>();
                    aspect.Name = DefaultAspect;
                    difference.Aspects.Add(aspect);
                }
                if (aspect.Xml == xml && !objectSpace.IsNewObject(difference)) return;
                aspect.Xml = xml;
                objectSpace.CommitChanges();
            }
        }

        ModelDifference Find(IObjectSpace objectSpace) =>
            objectSpace.GetObjects<ModelDifference>().FirstOrDefault(d => d.UserId == UserId && d.ContextId == contextId);
    }
}
