// Stand-in for the host CRM's SDK (the CRM cannot be had here): the host application, its state
// and its views, written from the plug-in's calls, plus the host's own part (log on, open a
// view, log off, shut down) that the example and tests play.
using System;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Users;

namespace Act.UI
{
    public interface IPlugin
    {
        void OnLoad(ActApplication app);
        void OnUnLoad();
    }

    public class ViewEventArgs : EventArgs { }
    public delegate void ViewEventHandler(object Sender, ViewEventArgs e);

    /// <summary>A detail view: a panel holding the view's TabControl.</summary>
    public class DetailView : UserControl
    {
        private readonly ActApplication app;

        public DetailView(ActApplication app, string viewName)
        {
            this.app = app;
            Name = viewName;
            Dock = DockStyle.Fill;
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("Notes");
            tabs.TabPages.Add("History");
            tabs.TabPages.Add("Activities");
            Controls.Add(tabs);
        }

        /// <summary>Reloads the current record, which the host announces as a contact change.</summary>
        public void RefreshView()
        {
            app.ApplicationState.CurrentContact = app.ApplicationState.CurrentContact;
            Refresh();
        }
    }

    public class ApplicationState
    {
        private Contact contact;
        private Group group;
        private Company company;

        public event EventHandler CurrentContactChanging, CurrentContactChanged;
        public event EventHandler CurrentGroupChanging, CurrentGroupChanged;
        public event EventHandler CurrentCompanyChanging, CurrentCompanyChanged;

        public Contact CurrentContact
        {
            get => contact;
            set { CurrentContactChanging?.Invoke(this, EventArgs.Empty); contact = value; CurrentContactChanged?.Invoke(this, EventArgs.Empty); }
        }

        public Group CurrentGroup
        {
            get => group;
            set { CurrentGroupChanging?.Invoke(this, EventArgs.Empty); group = value; CurrentGroupChanged?.Invoke(this, EventArgs.Empty); }
        }

        public Company CurrentCompany
        {
            get => company;
            set { CurrentCompanyChanging?.Invoke(this, EventArgs.Empty); company = value; CurrentCompanyChanged?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class ActApplication
    {
        public ActApplication(string databaseName, string userName)
        {
            ActFramework = new ActFramework(databaseName, userName);
            userNameToLogOn = userName;
        }

        private readonly string userNameToLogOn;

        public ActFramework ActFramework { get; }
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public MenuStrip MainMenu { get; } = new MenuStrip();
        public DetailView CurrentView { get; private set; }
        public string CurrentViewName => CurrentView?.Name ?? "";
        public string Version => typeof(ActApplication).Assembly.GetName().Version.ToString();

        public event EventHandler AfterLogon, BeforeLogoff, ShutDown, DatabaseChanged, Activated;
        public event ViewEventHandler ViewLoaded, ViewUnloaded;

        /// <summary>Host side: logs the database's user on.</summary>
        public void LogOn() => LogOn(userNameToLogOn, "");

        /// <summary>Host side: logs userName on when password is that user's; false when it is not.</summary>
        public bool LogOn(string userName, string password)
        {
            User user = Array.Find(ActFramework.Users.Users, u => u.DisplayName == userName && u.Password == password);
            if (user == null) return false;
            ActFramework.CurrentUser = user;
            DatabaseChanged?.Invoke(this, EventArgs.Empty);
            AfterLogon?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Host side: closes the shown view and opens viewName, e.g. "Act.UI.IContactDetailView".</summary>
        public DetailView ShowView(string viewName)
        {
            CloseView();
            CurrentView = new DetailView(this, viewName);
            ViewLoaded?.Invoke(this, new ViewEventArgs());
            Activated?.Invoke(this, EventArgs.Empty);
            return CurrentView;
        }

        /// <summary>Host side: unloads and disposes the shown view.</summary>
        public void CloseView()
        {
            if (CurrentView == null) return;
            ViewUnloaded?.Invoke(this, new ViewEventArgs());
            CurrentView.Dispose();
            CurrentView = null;
        }

        /// <summary>Host side: logs the user off; the view closes.</summary>
        public void LogOff()
        {
            BeforeLogoff?.Invoke(this, EventArgs.Empty);
            CloseView();
            ActFramework.CurrentUser = null;
        }

        /// <summary>Host side: the application shuts down.</summary>
        public void Exit() => ShutDown?.Invoke(this, EventArgs.Empty);
    }
}
