namespace Kindlian.ViewModels
{
    /// <summary>
    /// A dialog that edits one name (collections, devices); OK is enabled while the name is not
    /// blank. The caller applies Name when DialogResult is true.
    /// </summary>
    public class EditNameViewModel : ChildDialogScreen
    {
        private string name;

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

        public virtual bool CanOK => !string.IsNullOrWhiteSpace(Name);

        public virtual void OK()
        {
            DialogResult = true;
            Close();
        }
    }
}
