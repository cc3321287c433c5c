// Stand-in for DevExpress XAF frames and controllers: Frame, Window, Controller, WindowController, ViewController, ObjectViewController (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp
{
    public sealed class TemplateContext
    {
        TemplateContext(string name) { Name = name; }
        public string Name { get; }
        public static readonly TemplateContext ApplicationWindow = new TemplateContext("ApplicationWindow");
        public static readonly TemplateContext View = new TemplateContext("View");
        public static readonly TemplateContext PopupWindow = new TemplateContext("PopupWindow");
        public static readonly TemplateContext LookupWindow = new TemplateContext("LookupWindow");
        public static readonly TemplateContext LogonWindow = new TemplateContext("LogonWindow");
        public static readonly TemplateContext NestedFrame = new TemplateContext("NestedFrame");
        public override string ToString() => Name;
    }

    public interface IFrameTemplate
    {
        void SetView(View view);
    }

    public class Frame
    {
        readonly List<Controller> controllers = new List<Controller>();

        public Frame(XafApplication application, TemplateContext context)
        {
            Application = application;
            Context = context;
        }

        public XafApplication Application { get; }
        public TemplateContext Context { get; }
        public View View { get; private set; }
        public IEnumerable<Controller> Controllers => controllers;
        public IEnumerable<ActionBase> Actions => controllers.SelectMany(c => c.Actions);
        public event EventHandler<EventArgs> ViewChanged;

        public T GetController<T>() where T : Controller => controllers.OfType<T>().FirstOrDefault();

        public void RegisterControllers(IEnumerable<Controller> list)
        {
            foreach (var c in list)
            {
                controllers.Add(c);
                c.SetFrame(this);
            }
        }

        /// <summary>
        /// This stub always returns true and swaps the view without asking the old one whether it
        /// may close, whereas XAF's Frame.SetView returns false when the current view cannot be
        /// left.
        /// </summary>
        public virtual bool SetView(View view)
        {
            if (View != null)
            {
                View.CurrentObjectChanged -= View_SelectionChanged;
                View.SelectionChanged -= View_SelectionChanged;
            }
            foreach (var c in controllers.OfType<ViewController>()) c.SetView(null);
            View = view;
            if (view != null)
            {
                view.CurrentObjectChanged += View_SelectionChanged;
                view.SelectionChanged += View_SelectionChanged;
            }
            foreach (var c in controllers.OfType<ViewController>()) c.SetView(view);
            UpdateActions();
            ViewChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        void View_SelectionChanged(object sender, EventArgs e) => UpdateActions();

        public void UpdateActions()
        {
            foreach (var c in controllers.Where(c => c.Active))
                foreach (var a in c.Actions) a.UpdateState();
        }

        internal void Deactivate()
        {
            foreach (var c in controllers) c.Active["FrameClosed"] = false;
        }
    }

    public class Window : Frame
    {
        public Window(XafApplication application, TemplateContext context, bool isMain) : base(application, context) { IsMain = isMain; }
        public bool IsMain { get; }
        public bool IsClosed { get; private set; }
        public IFrameTemplate Template { get; private set; }
        public event EventHandler<EventArgs> TemplateChanged;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler<EventArgs> Closed;

        public void SetTemplate(IFrameTemplate template)
        {
            Template = template;
            template?.SetView(View);
            TemplateChanged?.Invoke(this, EventArgs.Empty);
        }

        public override bool SetView(View view)
        {
            base.SetView(view);
            Template?.SetView(view);
            return true;
        }

        public bool Close()
        {
            if (IsClosed) return true;
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel) return false;
            IsClosed = true;
            Deactivate();
            View?.Close();
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class Controller
    {
        bool isActive;

        public Controller()
        {
            Active["FrameAssigned"] = false;
            Active.Changed += (s, e) => UpdateActivation();
        }

        public string Name => GetType().FullName;
        public XafApplication Application { get; set; }
        public Frame Frame { get; private set; }
        public BoolList Active { get; } = new BoolList();
        public List<ActionBase> Actions { get; } = new List<ActionBase>();
        public event EventHandler<EventArgs> Activated;
        public event EventHandler<EventArgs> Deactivated;
        public event EventHandler<EventArgs> FrameAssigned;

        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
        protected virtual void OnFrameAssigned() { }

        public void SetFrame(Frame frame)
        {
            Frame = frame;
            Application ??= frame.Application;
            OnFrameAssigned();
            FrameAssigned?.Invoke(this, EventArgs.Empty);
            UpdateFrameConditions();
            Active["FrameAssigned"] = true;
        }

        protected virtual void UpdateFrameConditions() { }

        void UpdateActivation()
        {
            bool now = Active.ResultValue;
            if (now == isActive) return;
            isActive = now;
            if (now)
            {
                OnActivated();
                Activated?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnDeactivated();
                Deactivated?.Invoke(this, EventArgs.Empty);
            }
            foreach (var a in Actions)
            {
                a.Active["ControllerActive"] = now;
                if (now) a.UpdateState();
            }
        }
    }

    public class WindowController : Controller
    {
        WindowType targetWindowType = WindowType.Any;
        public Window Window => Frame as Window;

        public WindowType TargetWindowType
        {
            get => targetWindowType;
            set { targetWindowType = value; if (Frame != null) UpdateFrameConditions(); }
        }

        protected override void UpdateFrameConditions() =>
            Active["WindowType"] = Window != null && (TargetWindowType == WindowType.Any || (TargetWindowType == WindowType.Main) == Window.IsMain);
    }

    public class ViewController : Controller
    {
        ViewType targetViewType = ViewType.Any;
        Type targetObjectType;
        string targetViewId;

        public ViewController() { Active["ViewAssigned"] = false; }

        public View View { get; private set; }
        public IObjectSpace ObjectSpace => View?.ObjectSpace;
        public ViewType TargetViewType { get => targetViewType; set { targetViewType = value; UpdateViewConditions(); } }
        public Type TargetObjectType { get => targetObjectType; set { targetObjectType = value; UpdateViewConditions(); } }
        public string TargetViewId { get => targetViewId; set { targetViewId = value; UpdateViewConditions(); } }

        internal void SetView(View view)
        {
            Active["ViewAssigned"] = false;
            View = view;
            if (view == null) return;
            UpdateViewConditions();
            Active["ViewAssigned"] = true;
        }

        protected virtual bool IsTargetView(View view) =>
            ActionBase.MatchesViewType(TargetViewType, view)
            && (TargetObjectType == null || (view is ObjectView ov && ov.ObjectTypeInfo != null && TargetObjectType.IsAssignableFrom(ov.ObjectTypeInfo.Type)))
            && ActionBase.MatchesViewId(TargetViewId, view.Id);

        void UpdateViewConditions()
        {
            if (View != null) Active["ViewIsTarget"] = IsTargetView(View);
        }
    }

    public class ViewController<TView> : ViewController where TView : View
    {
        public ViewController()
        {
            if (typeof(DetailView).IsAssignableFrom(typeof(TView))) TargetViewType = ViewType.DetailView;
            else if (typeof(ListView).IsAssignableFrom(typeof(TView))) TargetViewType = ViewType.ListView;
        }
        public new TView View => base.View as TView;
        protected override bool IsTargetView(View view) => view is TView && base.IsTargetView(view);
    }

    public class ObjectViewController<TView, TObject> : ViewController<TView> where TView : ObjectView
    {
        public ObjectViewController() { TargetObjectType = typeof(TObject); }
    }
}
