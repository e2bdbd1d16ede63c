namespace CS_ACTXNet2006
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Lists the activity series templates; CreateActivityRecord fills listBox1 for a NEWSERIES call.
    /// </summary>
    [ComVisible(false)]
    public class ActivitySeriesDlg : Form
    {
        public ListBox listBox1;

        public ActivitySeriesDlg()
        {
            listBox1 = new ListBox();
            listBox1.Dock = DockStyle.Fill;
            Controls.Add(listBox1);
            Text = "Activity Series";
        }
    }
}
