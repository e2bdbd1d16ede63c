/*
 * Plays the host application for the tests: it builds an in-memory application for a test database
 * and its user, loads the plug-in into it, logs on, selects the first contact and opens a detail
 * view. Trace output is caught in a StringBuilder, which the tests read as Messages. Each test
 * creates one inside using, and Dispose unhooks the trace listener and closes the view.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.UI;
using CS_ACTXNet2006;
using Xunit;

// The plug-in keeps its INI file in its own folder and writes to the process-wide trace.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CS_ACTXNet2006.Tests
{
    /// <summary>Plays the host as the example does: loads the plug-in, logs on, opens a detail view.</summary>
    sealed class Host : IDisposable
    {
        internal readonly ActApplication App = new ActApplication("TestDB", "Pat Owner");
        internal readonly ACTXNetClass1 Plugin = new ACTXNetClass1();
        private readonly StringBuilder trace = new StringBuilder();
        private readonly TraceListener listener;

        internal Host(string viewName = "Act.UI.IContactDetailView")
        {
            // Removes the INI file an earlier test left behind so the plug-in starts with no
            // stored settings; File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(Plugin.GetAppPath(), "CS_ACTXNet2006.ini"));
            // The listener is added before OnLoad so that messages are caught from loading onward.
            listener = new Listener(trace);
            Trace.Listeners.Add(listener);
            ((IPlugin)Plugin).OnLoad(App);
            // Log-on, the contact choice and the view come after OnLoad, so the events they raise
            // can reach handlers the plug-in set up there.
            App.LogOn();
            App.ApplicationState.CurrentContact = App.ActFramework.Contacts.GetContacts(null)[0];
            App.ShowView(viewName);
        }

        /// <summary>
        /// Throws when no view is open, as after LogOff or CloseView, or when the view holds
        /// anything other than exactly one TabControl.
        /// </summary>
        internal TabControl Tabs => App.CurrentView.Controls.OfType<TabControl>().Single();
        internal string Messages => trace.ToString();
        /// <summary>
        /// GetContacts lists only primary contacts, in stored order, so this is the same contact
        /// the constructor made current.
        /// </summary>
        internal Contact Me => App.ActFramework.Contacts.GetContacts(null)[0];

        internal Contact NewContact(string name)
        {
            Contact contact = App.ActFramework.Contacts.CreateContact();
            contact.FullName = name;
            contact.Update();
            return contact;
        }

        public void Dispose()
        {
            // The listener is removed so later tests' trace output does not land in this builder;
            // the plug-in is not unloaded and the user is not logged off.
            Trace.Listeners.Remove(listener);
            App.CloseView();
        }

        private sealed class Listener : TraceListener
        {
            private readonly StringBuilder sb;
            internal Listener(StringBuilder sb) { this.sb = sb; }
            public override void Write(string message) => sb.Append(message);
            public override void WriteLine(string message) => sb.AppendLine(message);
        }
    }
}
