using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using ixvenia.Module.BusinessObjects.System;
using System;
using System.Threading;
using System.Timers;

namespace ixvenia.Module.Controllers.Security;

public class AdminNotificationController : WindowController
{
    private System.Timers.Timer? _monitoringTimer;
    private SynchronizationContext? _uiSynchronizationContext;
    private const int TimerIntervalMinutes = 30;

    public AdminNotificationController() => TargetWindowType = WindowType.Main;

    protected override void OnActivated()
    {
        base.OnActivated();
        // Prüfen, ob der Benutzer ein Administrator ist
        if (SecuritySystem.CurrentUser is ISecurityUserWithRoles user && user.IsUserInRole("Administrators"))
        {
            // Captured on the activating thread so timer ticks can be posted back to it. It stays
            // null where that thread has no context.
            _uiSynchronizationContext = SynchronizationContext.Current;

            // Prüfung sofort beim Login
            CheckForActiveAlerts(openListView: false);

            // The login check only shows the message; timer ticks also open the alert list.
            InitializeTimer();
        }
    }
    private void InitializeTimer()
    {
        // 30 minutes is 1,800,000 ms. AutoReset repeats the tick until OnDeactivated disposes the
        // timer.
        _monitoringTimer = new System.Timers.Timer(TimeSpan.FromMinutes(TimerIntervalMinutes).TotalMilliseconds);
        _monitoringTimer.Elapsed += OnTimerElapsed;
        _monitoringTimer.AutoReset = true;
        _monitoringTimer.Enabled = true;
    }
    /// <summary>
    /// Elapsed runs on a thread-pool thread, not on the UI thread.
    /// </summary>
    private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
    {        // Da ein Timer in einem separaten Hintergrund-Thread läuft, müssen wir zum UI- 
             // bzw. Main-Thread synchronisieren, bevor wir Warnmeldungen anzeigen.
        SynchronizationContext? uiSynchronizationContext = _uiSynchronizationContext;
        if (uiSynchronizationContext != null)
        {
            // The posted callback may run after deactivation, hence the Active check inside it.
            uiSynchronizationContext.Post(_ =>
            {
                // Stelle sicher, dass das Fenster noch aktiv ist
                if (Active)
                {
                    CheckForActiveAlerts(openListView: true);
                }
            }, null);
        }
        else
        {
            // Without a captured context the check runs on the timer thread itself.
            CheckForActiveAlerts(openListView: true);
        }
    }
    private void CheckForActiveAlerts(bool openListView)
    {
        // Application könnte im Background null sein
        if (Application == null) return;

        // Temporären ObjectSpace erstellen, um die Datenbank lesend abzufragen
        using (IObjectSpace tempSpace = Application.CreateObjectSpace(typeof(SystemAlert)))
        {
            // Zähle alle ungelösten Alarme
            int unresolvedAlerts = tempSpace.GetObjectsQuery<SystemAlert>()
                .Count(alert => !alert.IsResolved);

            if (unresolvedAlerts > 0)
            {
                // DevExpress Message-Box / Benachrichtigungs-Fenster
                string message = $"ALARM: Es wurden {unresolvedAlerts} Systemfehler erkannt, die Aufmerksamkeit erfordern!";
                // The warning stays for 15000 ms at the top.
                Application.ShowViewStrategy.ShowMessage(message, InformationType.Warning, 15000, InformationPosition.Top);
                if (openListView) { OpenAlertListView(); }
            }
        }
    }
    private void OpenAlertListView()
    {
        if (Application == null) return;

        // This object space goes to the popup list view, so unlike tempSpace it is not disposed
        // here.
        IObjectSpace space = Application.CreateObjectSpace(typeof(SystemAlert));
        ListView alertListView = Application.CreateListView(space, typeof(SystemAlert), true);

        // Öffne die ListView gezielt als Pop-up (modal), 
        // um den aktuellen Arbeitsfluss des Admins kurz zu alarmieren, 
        // falls er auf einem anderen Tab arbeitet.
        Application.ShowViewStrategy.ShowViewInPopupWindow(alertListView);
    }
    protected override void OnDeactivated()
    {
        // Wichtig: Timer stoppen und Events abmelden, um Memory Leaks zu verhindern
        if (_monitoringTimer != null)
        {
            _monitoringTimer.Stop();
            _monitoringTimer.Elapsed -= OnTimerElapsed;
            _monitoringTimer.Dispose();
            // Nulling lets a later activation start a fresh timer.
            _monitoringTimer = null;
        }
        _uiSynchronizationContext = null;
        base.OnDeactivated();
    }
}
