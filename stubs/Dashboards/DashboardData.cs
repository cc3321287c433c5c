// Stand-in for DevExpress.Persistent.BaseImpl.DashboardData (plain replacement, see README).
using System.ComponentModel;
using DevExpress.ExpressApp.Dashboards;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl {
    [NavigationItem("Dashboards"), DefaultProperty(nameof(Title))]
    public class DashboardData : BaseObject, IDashboardData {
        public DashboardData(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
            SynchronizeTitle = true;
        }
        // No designer here: saving keeps Title in step with the content's own title (001's SaveDocument).
        protected override void OnSaving() {
            base.OnSaving();
            if (SynchronizeTitle && !IsDeleted && !string.IsNullOrEmpty(Content)) this.SaveDocument(this.LoadDocument());
        }
        string title;
        public string Title {
            get => title;
            set => SetPropertyValue(nameof(Title), ref title, value);
        }
        string content;
        [Size(SizeAttribute.Unlimited), VisibleInListView(false)]
        public string Content {
            get => content;
            set => SetPropertyValue(nameof(Content), ref content, value);
        }
        bool synchronizeTitle;
        public bool SynchronizeTitle {
            get => synchronizeTitle;
            set => SetPropertyValue(nameof(SynchronizeTitle), ref synchronizeTitle, value);
        }
    }
}
