using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer
{
    /// <summary>
    /// A data source dialog whose connection may be one of the package's shared connections: the
    /// connections button sets <see cref="InnerConnection"/> and asks the dialog to show it.
    /// </summary>
    public interface ISharedConnectionDialog
    {
        ConnectionInfo InnerConnection { get; set; }

        void LoadConnection();
    }
}
