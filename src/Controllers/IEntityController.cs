namespace Kindlian.Controllers
{
    using Domain;

    /// <summary>
    /// The EntityController interface.
    /// </summary>
    internal interface IEntityController
    {
        /// <summary>
        /// Gets a value indicating whether any entity has changes.
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Gets or sets the KindlianContext.
        /// </summary>
        KindlianContext KindlianContext { get; set; }

        /// <summary>
        /// Sets up an EntityController.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Saves all changes to the database.
        /// </summary>
        /// <returns>True/False depending on the success or failure of the op</returns>
        bool Save();

        /// <summary>
        /// Unsets all properties and variables of a EntityController.
        /// </summary>
        void Shutdown();
    }
}
