/*
 * Enumerates named message kinds. No member has an explicit value, so each number is the member's
 * position counting from zero.
 */
namespace Kindlian.Core
{
    /// <summary>
    /// The messages.
    /// </summary>
    public enum Messages
    {
        Scan,
        SelectCollection,
        ShowBooksView,
        ShowDeviceInfo,
        AddDevice,
        ShowBookInfo,
        DeleteDevice,
        UnplugDevice,
        RefreshBooksView,
        RemoveBookFromCollection,
        RemoveCollectionFromDevice,
        AddBooks,
        ShowOPDSCatalogs,
        ViewBook,
        ShowAllDownloadedBooks,
        EditBook,
        UncategarizedBook,
        UpdateStatistic,
        AddBooksCollection,
        ShowMainView,
		Init,
		UpdateTitle,
		/// <summary>
		/// New members belong after this one, because inserting one earlier changes the number of
		/// every member that follows.
		/// </summary>
		ResetActiveItem
    }
}
