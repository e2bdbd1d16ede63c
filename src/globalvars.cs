using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CS_ACTXNet2006
{
    // Contains variables which are resusable throughout the application
    // Useful for global access
    [ComVisible(false)]
    internal class globalvars
    {
        /// <summary>
        /// Static field shared process-wide; null until assigned, and any caller may replace it.
        /// </summary>
        internal static ACTXNetClass1 g_ACTXNetClass1;

        /// <summary>
        /// Members are static, so an instance gives no access to g_ACTXNetClass1.
        /// </summary>
        internal globalvars()
        {
        }
    }
}
