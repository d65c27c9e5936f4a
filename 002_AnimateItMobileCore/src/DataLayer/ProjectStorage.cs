using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using System.IO;

namespace AnimateItMobile.Core.DataLayer
{
    /// <summary>
    /// Keeps the id-to-folder map built once at startup and hands out shared database connections
    /// per project.
    /// </summary>
    public class ProjectStorage : IDisposable
    {
        private const string AndroidNoMediaFile = ".nomedia";

        private readonly string _projectsDir;
        private readonly IDictionary<Guid, string> _projects;
        private readonly RefcountedObjectPool<Guid, SQLiteConnection> _connectionPool; 

        public ProjectStorage(string projectsDir, bool androidNoMedia)
        {
            if (!Directory.Exists(projectsDir))
            {
                Directory.CreateDirectory(projectsDir);
            }

            // The .nomedia marker keeps Android media scanners from indexing the frame images.
            var noMediaFile = Path.Combine(projectsDir, AndroidNoMediaFile);
            if (androidNoMedia && !File.Exists(noMediaFile))
            {
                File.Create(noMediaFile).Dispose();
            }

            // The pool opens the connection on first use and closes it when the last holder
            // releases it. GetProjectDir throws for unknown ids.
            _connectionPool = new RefcountedObjectPool<Guid, SQLiteConnection>(key =>
            {
                return new SQLiteConnection(Path.Combine(GetProjectDir(key), DataConstants.DBFile), SQLiteOpenFlags.ReadWrite, false);
            });

            _projectsDir = projectsDir;
            // Projects whose id cannot be read are left out of this map and cannot be opened.
            _projects = GetAllProjectIds(projectsDir);
        }

        public void Dispose()
        {
            _connectionPool.Dispose();
        }

        public PooledObject<SQLiteConnection> Open(Guid projectId)
        {
            return _connectionPool.Alloc(projectId);
        }

        private static IDictionary<Guid, string> GetAllProjectIds(string projectsDir)
        {
            return FileSystemHelpers.GetAllProjectPaths(projectsDir)
                .Select(x => new Tuple<Guid, string>(SafeIdForProject(x), x))
                .Where(x => !x.Item1.Equals(Guid.Empty))
                .ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Get the project ID but return an empty guid if there are any issues.
        /// 
        /// Sometimes projects fail to load due to a variety of reasons such as the app being interrupted prior to the database
        /// version being written to the database or the database being completely corrupt or simply not being a datatbase at
        /// all. This way, we skip such projects without causing a full app failure.
        /// </summary>
        private static Guid SafeIdForProject(string projectDir)
        {
            try
            {
                return IdForProject(projectDir);
            }
            catch
            {
                // deliberately ignored, because it may be failing for one of many reasons and we just want to leave the invalid
                // projects behind.
                return Guid.Empty;
            }
        }

        private static Guid IdForProject(string projectDir)
        {
            using (var conn = new SQLiteConnection(Path.Combine(projectDir, DataConstants.DBFile), SQLiteOpenFlags.ReadWrite, false))
            {
                int version = conn.ExecuteScalar<int>("PRAGMA user_version;");
                if (version != DataConstants.DBVersion)
                {
                    return Guid.Empty;
                }

                var list = conn.Query<ProjectInfo>("select projectId from ProjectInfo");
                // First throws when ProjectInfo is empty; SafeIdForProject turns that into
                // Guid.Empty.
                return new Guid(list.First().projectId);
            }
        }

        public IEnumerable<Guid> GetProjectIds()
        {
            // Returns a copy so callers can create or delete projects while iterating.
            return _projects.Keys.ToList();
        }

        public string GetProjectDir(Guid projectId)
        {
            if (!_projects.ContainsKey(projectId))
            {
                throw new ArgumentException("Project with id " + projectId + " does not exist");
            }
            return _projects[projectId];
        }

        /// <summary>
        /// Create a new project and return its id.
        /// </summary>
        public Guid CreateProject()
        {
            var projectInfo = ProjectInitialization.MakeProject(_projectsDir);
            _projects.Add(projectInfo.Item1, projectInfo.Item2);
            return projectInfo.Item1;
        }

        public void DeleteProject(Guid projectId)
        {
            // The folder is removed before the map entry; if deletion throws, the project stays
            // listed.
            Directory.Delete(GetProjectDir(projectId), true);
            _projects.Remove(projectId);
        }
    }
}
