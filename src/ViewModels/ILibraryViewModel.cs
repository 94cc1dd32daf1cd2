/*
 * Exposes the library's collections as a settable WPF CollectionViewSource.
 */
using System.Windows.Data;

namespace Kindlian.ViewModels
{
    public interface ILibraryViewModel
    {
        CollectionViewSource LibraryCollections { get; set; }
    }
}
