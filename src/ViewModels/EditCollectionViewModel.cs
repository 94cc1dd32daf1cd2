using Kindlian.Domain;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a new or renamed collection (EditCollectionView); the caller gives the
    /// collection the name on OK.
    /// </summary>
    public class EditCollectionViewModel : EditNameViewModel
    {
        public EditCollectionViewModel(Collection collection)
        {
            // AddNewCollection passes the placeholder " ", which starts the dialog empty.
            Name = collection.Name?.Trim() ?? string.Empty;
        }
    }
}
