// Stand-in for AlfaReader.OPDS.Core (the maker's OPDS module): code-behind of the download screen.
namespace AlfaReader.OPDS.Core
{
    public partial class OPDSCatalogsView
    {
        public OPDSCatalogsView()
        {
            InitializeComponent();
        }
    }
}
