/*
 * Tracks shell state for one process by feeding its own stored flags through the two routers. Each
 * routed flag is appended to an ordered list of named actions, and no window is actually touched.
 * Runtime host state changes update only login visibility and the tray icon. Second-launch intents
 * update only the three window visibilities. Every handler reads the current state, resolves a
 * transition, records its actions, and then saves the transition's state, so later calls see
 * earlier results.
 */
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell.SecondLaunch;

namespace ObneFen.Cloud.Client.Shell;

internal sealed class ClientDesktopShellProcessObserver
{
    /// <summary>
    /// Action names are appended in call order and never cleared, so the list keeps the full
    /// history.
    /// </summary>
    private readonly List<string> actions;
    /// <summary>
    /// Fixed at construction. If false, the state router never sets the tray icon, so "tray.ensure"
    /// is never recorded.
    /// </summary>
    private readonly bool canUseTrayIcon;
    private bool isLoginWindowVisible;
    private bool hasTrayIcon;
    private bool isSettingsWindowVisible;
    private bool isControllersWindowVisible;

    public ClientDesktopShellProcessObserver(
        bool canUseTrayIcon = true,
        bool isLoginWindowVisible = false,
        bool hasTrayIcon = false,
        bool isSettingsWindowVisible = false,
        bool isControllersWindowVisible = false)
    {
        // The list must exist before any handler runs. The initial flags go through the same
        // setters that the handlers use.
        actions = [];
        this.canUseTrayIcon = canUseTrayIcon;
        SetIsLoginWindowVisible(isLoginWindowVisible);
        SetHasTrayIcon(hasTrayIcon);
        SetIsSettingsWindowVisible(isSettingsWindowVisible);
        SetIsControllersWindowVisible(isControllersWindowVisible);
    }

    public void HandleRuntimeHostStateChanged(ClientRuntimeHostState state)
    {
        // The desktop shell is always treated as showable here, so AuthenticationRequired always
        // results in a visible login window.
        var transition = ClientDesktopShellStateRouter.Resolve(
            state,
            IsLoginWindowVisible,
            HasTrayIcon,
            canShowDesktopShell: true,
            canUseTrayIcon);

        if (transition.ShowLoginWindow)
            actions.Add("login.show");

        if (transition.HideLoginWindow)
            actions.Add("login.hide");

        if (transition.EnsureTrayIcon)
            actions.Add("tray.ensure");

        // The state is stored after the actions are recorded. A repeated state then yields no
        // duplicate "login.show" or "tray.ensure".
        SetIsLoginWindowVisible(transition.IsLoginWindowVisible);
        SetHasTrayIcon(transition.HasTrayIcon);
    }

    /// <summary>
    /// Actions are recorded in a fixed order: login, then settings show and activate, then
    /// controllers show and activate.
    /// </summary>
    public void HandleSecondLaunchIntent(ClientSecondLaunchIntent intent)
    {
        var transition = ClientDesktopShellIntentRouter.Resolve(
            intent,
            IsLoginWindowVisible,
            IsSettingsWindowVisible,
            IsControllersWindowVisible);

        if (transition.ActivateLoginWindow)
            actions.Add("login.activate");

        if (transition.ShowSettingsWindow)
            actions.Add("settings.show");

        if (transition.ActivateSettingsWindow)
            actions.Add("settings.activate");

        if (transition.ShowControllersWindow)
            actions.Add("controllers.show");

        if (transition.ActivateControllersWindow)
            actions.Add("controllers.activate");

        // Login visibility is written back too, although the intent router only passes through or
        // sets it to true.
        SetIsSettingsWindowVisible(transition.IsSettingsWindowVisible);
        SetIsControllersWindowVisible(transition.IsControllersWindowVisible);
        SetIsLoginWindowVisible(transition.IsLoginWindowVisible);
    }

    public IReadOnlyList<string> Actions => actions;
    public bool IsLoginWindowVisible => isLoginWindowVisible;

    private void SetIsLoginWindowVisible(bool value)
    {
        isLoginWindowVisible = value;
    }

    public bool HasTrayIcon => hasTrayIcon;

    private void SetHasTrayIcon(bool value)
    {
        hasTrayIcon = value;
    }

    public bool IsSettingsWindowVisible => isSettingsWindowVisible;

    private void SetIsSettingsWindowVisible(bool value)
    {
        isSettingsWindowVisible = value;
    }

    public bool IsControllersWindowVisible => isControllersWindowVisible;

    private void SetIsControllersWindowVisible(bool value)
    {
        isControllersWindowVisible = value;
    }
}
