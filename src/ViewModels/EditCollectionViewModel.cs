using Kindlian.Domain;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a new or renamed collection (EditCollectionView). OK writes the name to the
    /// collection, so a new collection added by AddNewCollection carries it.
    /// </summary>
    public class EditCollectionViewModel : ChildDialogScreen
    {
        private readonly Collection collection;
        private string name;

        public EditCollectionViewModel(Collection collection)
        {
            this.collection = collection;
            // AddNewCollection passes the placeholder " ", which starts the dialog empty.
            Name = collection.Name?.Trim() ?? string.Empty;
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyOfPropertyChange(() => Name);
                NotifyOfPropertyChange(() => CanOK);
            }
        }

        public bool CanOK => !string.IsNullOrWhiteSpace(Name);

        public void OK()
        {
            collection.Name = Name;
            DialogResult = true;
            Close();
        }
    }
}
