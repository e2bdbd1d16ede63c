// Plays the host's part: creates the stand-in application, loads the plug-in, logs on, makes a
// contact current, opens the contact detail view in a window and runs the message loop. Once
// the window shows, it moves to a second contact and saves it, so the console shows the
// plug-in's messages. When the window closes, the host shuts down and unloads the plug-in.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.UI;
using CS_ACTXNet2006;

static class Program
{
    [STAThread]
    static void Main()
    {
        Trace.Listeners.Add(new ConsoleTraceListener());
        ActApplication app = new ActApplication("Example", "Pat Owner");
        IPlugin plugin = new ACTXNetClass1();
        plugin.OnLoad(app);
        app.LogOn();
        app.ApplicationState.CurrentContact = app.ActFramework.Contacts.GetContacts(null)[0];

        Form window = new Form { Text = "Contact Detail View", Width = 800, Height = 600 };
        window.Controls.Add(app.ShowView("Act.UI.IContactDetailView"));
        window.Shown += delegate
        {
            Contact other = app.ActFramework.Contacts.CreateContact();
            other.FullName = "Sam Sample";
            other.Update();
            app.ApplicationState.CurrentContact = other;
            other.Update();
        };
        Application.Run(window);
        app.Exit();
        plugin.OnUnLoad();
    }
}
