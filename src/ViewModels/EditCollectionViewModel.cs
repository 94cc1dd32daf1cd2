using Kindlian.Domain;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a new or renamed collection (EditCollectionView). OK writes the name to the
    /// collection, so a new collection added by AddNewCollection carries it.
    /// </summary>
    public class EditCollectionViewModel : EditNameViewModel
    {
        private readonly Collection collection;

        public EditCollectionViewModel(Collection collection)
        {
            this.collection = collection;
            // AddNewCollection passes the placeholder " ", which starts the dialog empty.
            Name = collection.Name?.Trim() ?? string.Empty;
        }

        public override void OK()
        {
            collection.Name = Name;
            base.OK();
        }
    }
}
