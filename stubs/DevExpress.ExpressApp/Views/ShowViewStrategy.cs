// Stand-in for DevExpress XAF ShowViewStrategyBase, ShowViewParameters and ShowViewSource (plain replacement, see README).
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp
{
    public class ShowViewParameters
    {
        public View CreatedView { get; set; }
        public TargetWindow TargetWindow { get; set; } = TargetWindow.Default;
        public TemplateContext Context { get; set; }
        public bool CreateAllControllers { get; set; } = true;
        public List<Controller> Controllers { get; } = new List<Controller>();
    }

    public class ShowViewSource
    {
        public ShowViewSource(Frame sourceFrame, Actions.ActionBase sourceAction)
        {
            SourceFrame = sourceFrame;
            SourceAction = sourceAction;
        }
        public Frame SourceFrame { get; }
        public Actions.ActionBase SourceAction { get; }
    }

    public abstract class ShowViewStrategyBase
    {
        protected ShowViewStrategyBase(XafApplication application) { Application = application; }
        public XafApplication Application { get; }

        public abstract void ShowMessage(string message, InformationType type, int displayInterval, InformationPosition position);
        public void ShowMessage(string message, InformationType type = InformationType.Info, int displayInterval = 0) =>
            ShowMessage(message, type, displayInterval, InformationPosition.Top);

        // Current with a source frame: that frame shows the view; otherwise a new window (modal for NewModalWindow) is created and handed to ShowWindow.
        public virtual void ShowView(ShowViewParameters parameters, ShowViewSource source)
        {
            var view = parameters.CreatedView;
            if (view == null) return;
            if (parameters.TargetWindow == TargetWindow.Current && source?.SourceFrame != null)
            {
                source.SourceFrame.SetView(view);
                return;
            }
            var context = parameters.Context ?? (parameters.TargetWindow == TargetWindow.NewModalWindow ? TemplateContext.PopupWindow : TemplateContext.View);
            var window = Application.CreateWindow(context, parameters.Controllers, parameters.CreateAllControllers);
            window.SetView(view);
            ShowWindow(window, parameters, source);
        }

        protected abstract void ShowWindow(Window window, ShowViewParameters parameters, ShowViewSource source);

        public void ShowViewInPopupWindow(View view, Action okDelegate = null, Action cancelDelegate = null, string okButtonCaption = null, string cancelButtonCaption = null)
        {
            var dialog = Application.CreateController<DialogController>();
            dialog.AcceptHandler = w => okDelegate?.Invoke();
            dialog.CancelHandler = w => cancelDelegate?.Invoke();
            if (okButtonCaption != null) dialog.AcceptAction.Caption = okButtonCaption;
            if (cancelButtonCaption != null) dialog.CancelAction.Caption = cancelButtonCaption;
            var parameters = new ShowViewParameters { CreatedView = view, TargetWindow = TargetWindow.NewModalWindow, Context = TemplateContext.PopupWindow };
            parameters.Controllers.Add(dialog);
            ShowView(parameters, new ShowViewSource(Application.MainWindow, null));
        }
    }
}
