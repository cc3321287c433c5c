// Stand-in for DevExpress XAF actions and dialogs: ActionBase, SimpleAction, PopupWindowShowAction, DialogController, ShowNavigationItemController (plain replacement, see README).
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Actions
{
    public class ActionBaseEventArgs : EventArgs
    {
        public ActionBaseEventArgs(ActionBase action) { Action = action; }
        public ActionBase Action { get; }
        public ShowViewParameters ShowViewParameters { get; } = new ShowViewParameters();
    }

    public class SimpleActionExecuteEventArgs : ActionBaseEventArgs
    {
        public SimpleActionExecuteEventArgs(ActionBase action, object currentObject, IList selectedObjects) : base(action)
        {
            CurrentObject = currentObject;
            SelectedObjects = selectedObjects;
        }
        public object CurrentObject { get; }
        public IList SelectedObjects { get; }
    }

    public class CustomizePopupWindowParamsEventArgs : EventArgs
    {
        public CustomizePopupWindowParamsEventArgs(XafApplication application, PopupWindowShowAction action, DialogController dialogController)
        {
            Application = application;
            Action = action;
            DialogController = dialogController;
        }
        public XafApplication Application { get; }
        public PopupWindowShowAction Action { get; }
        public View View { get; set; }
        public DialogController DialogController { get; set; }
        public TemplateContext Context { get; set; } = TemplateContext.PopupWindow;
    }

    public class PopupWindowShowActionExecuteEventArgs : SimpleActionExecuteEventArgs
    {
        public PopupWindowShowActionExecuteEventArgs(ActionBase action, Window popupWindow, object currentObject, IList selectedObjects)
            : base(action, currentObject, selectedObjects)
        {
            PopupWindow = popupWindow;
        }
        public Window PopupWindow { get; }
        public View PopupWindowView => PopupWindow?.View;
        public object PopupWindowViewCurrentObject => PopupWindowView?.CurrentObject;
    }

    public abstract class ActionBase
    {
        string caption;

        protected ActionBase(Controller owner, string id, PredefinedCategory category) : this(owner, id, category.ToString()) { }
        protected ActionBase(Controller owner, string id, string category)
        {
            Controller = owner;
            Id = id;
            Category = category;
            Active["ControllerActive"] = false;
            owner?.Actions.Add(this);
        }

        public string Id { get; }
        public string Caption { get => caption ?? CaptionHelper.ConvertCompoundName(Id); set => caption = value; }
        public string Category { get; set; }
        public string ImageName { get; set; }
        public string ToolTip { get; set; }
        public string ConfirmationMessage { get; set; }
        public string TargetViewId { get; set; }
        public string TargetObjectsCriteria { get; set; }
        public ViewType TargetViewType { get; set; } = ViewType.Any;
        public Type TargetObjectType { get; set; }
        public BoolList Active { get; } = new BoolList();
        public BoolList Enabled { get; } = new BoolList();
        public Controller Controller { get; }
        public XafApplication Application => Controller?.Application;
        public Frame Frame => Controller?.Frame;
        public View View => Frame?.View;
        public bool Available => Active && Enabled;
        public event EventHandler<CancelEventArgs> Executing;
        public event EventHandler<ActionBaseEventArgs> Executed;

        internal static bool MatchesViewId(string targetViewIds, string viewId) =>
            string.IsNullOrWhiteSpace(targetViewIds) || targetViewIds.Split(';', ',').Select(s => s.Trim()).Contains(viewId);

        internal static bool MatchesViewType(ViewType target, View view) =>
            target == ViewType.Any || (target == ViewType.DetailView && view is DetailView) || (target == ViewType.ListView && view is ListView);

        // Re-checks the target conditions against the frame's current view and its current object.
        public void UpdateState()
        {
            var view = View;
            Active["TargetViewId"] = MatchesViewId(TargetViewId, view?.Id);
            Active["TargetViewType"] = TargetViewType == ViewType.Any || (view != null && MatchesViewType(TargetViewType, view));
            Active["TargetObjectType"] = TargetObjectType == null || (view is ObjectView ov && ov.ObjectTypeInfo != null && TargetObjectType.IsAssignableFrom(ov.ObjectTypeInfo.Type));
            Enabled["TargetObjectsCriteria"] = FitsCriteria(view);
        }

        bool FitsCriteria(View view)
        {
            if (string.IsNullOrWhiteSpace(TargetObjectsCriteria)) return true;
            var objects = view?.SelectedObjects?.Cast<object>().ToList();
            if ((objects == null || objects.Count == 0) && view?.CurrentObject != null) objects = new[] { view.CurrentObject }.ToList();
            if (objects == null || objects.Count == 0) return false;
            var evaluator = new ExpressionEvaluator(CriteriaOperator.Parse(TargetObjectsCriteria));
            try { return objects.All(evaluator.Fit); }
            catch (ArgumentException) { return false; }
        }

        protected bool OnExecuting()
        {
            UpdateState();
            if (!Available) return false;
            var args = new CancelEventArgs();
            Executing?.Invoke(this, args);
            return !args.Cancel;
        }

        protected void OnExecuted(ActionBaseEventArgs args)
        {
            Executed?.Invoke(this, args);
            if (args.ShowViewParameters.CreatedView != null)
                Application.ShowViewStrategy.ShowView(args.ShowViewParameters, new ShowViewSource(Frame, this));
        }

        public override string ToString() => Id;
    }

    public class SimpleAction : ActionBase
    {
        public SimpleAction(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { }
        public SimpleAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public event EventHandler<SimpleActionExecuteEventArgs> Execute;

        public bool DoExecute()
        {
            if (!OnExecuting()) return false;
            var args = new SimpleActionExecuteEventArgs(this, View?.CurrentObject, View?.SelectedObjects);
            Execute?.Invoke(this, args);
            OnExecuted(args);
            return true;
        }
    }

    public class PopupWindowShowAction : ActionBase
    {
        public PopupWindowShowAction(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { }
        public PopupWindowShowAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public event EventHandler<CustomizePopupWindowParamsEventArgs> CustomizePopupWindowParams;
        public event EventHandler<PopupWindowShowActionExecuteEventArgs> Execute;
        public event EventHandler<EventArgs> Cancel;

        // CustomizePopupWindowParams → the popup's view in a modal window with a DialogController → Execute on accept.
        public bool ShowPopupWindow()
        {
            if (!OnExecuting()) return false;
            var dialog = Application.CreateController<DialogController>();
            var args = new CustomizePopupWindowParamsEventArgs(Application, this, dialog);
            CustomizePopupWindowParams?.Invoke(this, args);
            if (args.View == null) return false;
            dialog = args.DialogController ?? dialog;
            dialog.AcceptHandler = DoExecute;
            dialog.CancelHandler = w => Cancel?.Invoke(this, EventArgs.Empty);
            var parameters = new ShowViewParameters { CreatedView = args.View, TargetWindow = TargetWindow.NewModalWindow, Context = args.Context };
            parameters.Controllers.Add(dialog);
            Application.ShowViewStrategy.ShowView(parameters, new ShowViewSource(Frame, this));
            return true;
        }

        public void DoExecute(Window popupWindow)
        {
            var args = new PopupWindowShowActionExecuteEventArgs(this, popupWindow, View?.CurrentObject, View?.SelectedObjects);
            Execute?.Invoke(this, args);
            OnExecuted(args);
        }
    }
}

namespace DevExpress.ExpressApp.SystemModule
{
    using DevExpress.ExpressApp.Actions;

    public class DialogControllerAcceptingEventArgs : CancelEventArgs { }

    public class DialogController : WindowController
    {
        public DialogController()
        {
            AcceptAction = new SimpleAction(this, "DialogOK", "PopupActions") { Caption = "OK" };
            AcceptAction.Execute += (s, e) => Accept();
            CancelAction = new SimpleAction(this, "DialogCancel", "PopupActions") { Caption = "Cancel" };
            CancelAction.Execute += (s, e) => Cancel();
        }

        public SimpleAction AcceptAction { get; }
        public SimpleAction CancelAction { get; }
        public bool SaveOnAccept { get; set; } = true;
        public Action<Window> AcceptHandler { get; set; }
        public Action<Window> CancelHandler { get; set; }
        public event EventHandler<DialogControllerAcceptingEventArgs> Accepting;
        public event EventHandler<EventArgs> Cancelling;

        // Runs the accept steps; an exception leaves the window open (the UI shows it).
        public bool Accept()
        {
            var args = new DialogControllerAcceptingEventArgs();
            Accepting?.Invoke(this, args);
            if (args.Cancel) return false;
            AcceptHandler?.Invoke(Window);
            if (SaveOnAccept) Window?.View?.ObjectSpace?.CommitChanges();
            Window?.Close();
            return true;
        }

        public void Cancel()
        {
            Cancelling?.Invoke(this, EventArgs.Empty);
            CancelHandler?.Invoke(Window);
            Window?.Close();
        }
    }

    public class CustomShowNavigationItemEventArgs : HandledEventArgs
    {
        public CustomShowNavigationItemEventArgs(Type objectType, IModelNavigationItem item, ShowViewParameters parameters)
        {
            ObjectType = objectType;
            NavigationItem = item;
            ShowViewParameters = parameters;
        }
        public Type ObjectType { get; }
        public IModelNavigationItem NavigationItem { get; }
        public ShowViewParameters ShowViewParameters { get; }
    }

    public class ShowNavigationItemController : WindowController
    {
        public ShowNavigationItemController() { TargetWindowType = WindowType.Main; }
        public event EventHandler<CustomShowNavigationItemEventArgs> CustomShowNavigationItem;

        public void ShowNavigationItem(IModelNavigationItem item) =>
            ShowNavigationItem(((item?.View as IModelObjectView)?.ModelClass?.TypeInfo?.Type) ?? throw new ArgumentException("The navigation item has no object view."), item);

        public void ShowNavigationItem(Type objectType) => ShowNavigationItem(objectType, null);

        void ShowNavigationItem(Type objectType, IModelNavigationItem item)
        {
            var parameters = new ShowViewParameters { TargetWindow = TargetWindow.Current, Context = TemplateContext.View };
            var args = new CustomShowNavigationItemEventArgs(objectType, item, parameters);
            CustomShowNavigationItem?.Invoke(this, args);
            // Unless a handler takes over, this stub always builds the default list view of the
            // object type and ignores the view the navigation item names; XAF shows the item's own
            // view, which may be a detail view.
            if (!args.Handled) parameters.CreatedView = Application.CreateListView(Application.CreateObjectSpace(objectType), objectType, true);
            if (parameters.CreatedView != null) Application.ShowViewStrategy.ShowView(parameters, new ShowViewSource(Frame, null));
        }
    }
}
