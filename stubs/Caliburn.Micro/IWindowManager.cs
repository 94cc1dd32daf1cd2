// Stand-in for Caliburn.Micro (not served here): the window manager contract (3.x shape). No WPF types.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
