// Stand-in for the DevExpress.XtraEditors controls that DeviceTest uses (not served here):
// plain Windows Forms classes under the names the screens derive from.
namespace DevExpress.XtraEditors
{
    public class XtraForm : System.Windows.Forms.Form
    {
    }

    public class SimpleButton : System.Windows.Forms.Button
    {
    }
}
