using System;
using System.Collections.Generic;
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Stores and reads applications in the persistent database.
    /// </summary>
    public interface IApplicationsService
    {
        IEnumerable<Application> GetApplications();
        Application InsertApplication(Application application);
        /// <summary>
        /// Deletes an application by its id.
        /// </summary>
        void DeleteApplication(Guid id);

        /// <summary>
        /// Updates application in a QuaraTix persistent database if it is found
        /// </summary>
        /// <param name="application">Instance of an application</param>
        /// <returns>Instance of an application</returns>
        Application UpdateApplication(Application application);

        /// <summary>
        /// Updates application in the database and creates it if it is missing
        /// </summary>
        /// <param name="application">Instance of an application</param>
        /// <returns>Instance of an application</returns>
        Application InsertOrUpdateApplication(Application application);

        /// <summary>
        /// Gets application information for the given path and
        /// stores it in QuaraTix persistent database.
        /// </summary>
        /// <param name="path">Path to the application</param>
        /// <returns>Instance of an application</returns>
        Application InsertNewGameFromPath(string path);
    }
}
