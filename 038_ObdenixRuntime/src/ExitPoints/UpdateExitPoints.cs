using System.IO;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Runtime.ExitPoints
{
    internal static class UpdateExitPoints
    {
        /// <summary>
        /// This method takes care of moving Obdenix databases to project folders or removing them if there is no matching project.
        /// It runs after installing a product update, depending on existing Runtime product version.
        /// </summary>
        public static void AfterInstallingUpdateExitPoints(ProductVersion initialVersion)
        {
            // Move obdenix databases to project folder during update.
            if (initialVersion == null
                || initialVersion < new ProductVersion(2, 19, 0))
            {
                // Versions before 2.19.0, or an unknown prior version, still keep databases flat
                // in the Obdenix folder and need the move.
                MoveObdenixDatabasesToProjectFolders();
            }
        }

        /// <summary>
        /// Idempotent: after a run no top-level .db files remain, so a second call does nothing.
        /// </summary>
        public static void MoveObdenixDatabasesToProjectFolders()
        {
            var obdenixFolder = FolderHelper.GetObdenixFolder();

            if (!obdenixFolder.Exists)
            {
                return;
            }

            // Only top-level files are enumerated, so databases already inside project folders are
            // not touched.
            var filesToMove = obdenixFolder.EnumerateFiles();
            foreach (var file in filesToMove)
            {
                if (!file.Extension.Equals(".db", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Obdenix/{projekt_name}.db => Obdenix/{projekt_name}/{projekt_name}.db

                // 1. Check if corresponding project exists
                var projectName = file.Name[..^3];
                // Example: "Line1.db" gives project name "Line1" and folder Obdenix/Line1; the
                // three-character slice matches the ".db" check above.
                var newFolderPath = Path.Combine(obdenixFolder.FullName, projectName);

                // A database without a project folder of the same name is deleted, not kept.
                if (!Directory.Exists(newFolderPath))
                {
                    // No project with this name, delete obdenix database
                    file.Delete();
                    continue;
                }

                // Move database file into project folder
                var newDbPath = Path.Combine(newFolderPath, file.Name);

                // When both copies exist the newer one wins; on equal timestamps the top-level
                // file replaces the project copy.
                if (File.Exists(newDbPath))
                {
                    // Check if obdenix-database in project folder is newer. If it is, we delete the obdenix-database at ./Obdenix/{project_name}.db
                    // Otherwise, we overwrite the obdenix-database in the project folder with it.
                    if (file.LastWriteTime < File.GetLastWriteTime(newDbPath))
                    {
                        file.Delete();
                    }
                    else
                    {
                        // MoveTo without overwrite fails if the target exists, so the old copy is
                        // deleted first.
                        File.Delete(newDbPath);
                        file.MoveTo(newDbPath);
                    }
                }
                else
                {
                    file.MoveTo(newDbPath);
                }
            }
        }
    }
}
