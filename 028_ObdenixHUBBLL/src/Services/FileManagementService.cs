/*
 * Manages a virtual file tree whose folders and files are database records (blob heads, each with
 * versioned blobs), while file contents live in a separate storage service addressed by a head's
 * UniqueNameOnDisk plus a version id taken from the content hash. Most public operations catch
 * their own exceptions, log them and return a response object, status code or empty array instead
 * of throwing. There are two sets of callers: the signed-in session user, whose admin flag or user
 * group decides what is visible, and requests identified by a user group key, which are checked
 * through HasAccess. Write paths pair a storage step with a database save and try to undo one side
 * when the other fails. Every upload goes through UploadAsync, which creates a new file,
 * reactivates an existing version or adds a new version, and version differences for .pbmx and
 * .pbfx archives are then calculated and cached on the blob row.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.FileManagement;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.Globalization;
using System.IO.Compression;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using Obdenix.HUB.Web.Common.Exceptions;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Holds no state of its own between calls apart from the injected services, so each operation
    /// reloads the records it needs. The session service identifies the current user for the
    /// non-key operations, and all database work goes through the shared unit of work, whose
    /// SaveChangesAsync commits the changes each method has tracked so far.
    /// </summary>
    public class FileManagementService : IFileManagementService
    {
        private readonly IAuthSessionService _session;
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        private readonly IFileManagementAccessService _fileManagementAccessService;
        private readonly IBoxService _boxService;
        /// <summary>
        /// Storage for file contents, addressed by a head's UniqueNameOnDisk and, for versioned
        /// reads and writes, by the lowercase hex content hash that GetBlobVersionId produces.
        /// </summary>
        private readonly IFileManagementStorageService _storageService;
        /// <summary>
        /// In this class the provider is used only to resolve IWebRuntimeService when a delete is
        /// checked. When that service is not registered, the check finds no users and deletion goes
        /// ahead.
        /// </summary>
        private readonly IServiceProvider _services;

        public FileManagementService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService session, IFileManagementAccessService accessService, IBoxService boxService, IFileManagementStorageService storageService, IServiceProvider services)
        {
            _obdenixDatabase = obdenixDatabase;
            _session = session;
            _fileManagementAccessService = accessService;
            _boxService = boxService;
            _storageService = storageService;
            _services = services;
        }

        /// <summary>
        /// Works in phases. First come the limit and disk-space checks, then a planning loop that
        /// finds conflicts, drops overwritten destination records and builds in-memory copies.
        /// After that come access rights, storage copies and a single database save, with storage
        /// cleanup last. fullPaths feeds only the limit checks, while blobHeadIds decides what is
        /// copied. When overwrite is false, names that already exist at the destination are skipped
        /// and returned in conflictingFiles of a successful response, not as an error.
        /// </summary>
        public async Task<ResponseResult> CopyFilesAsync(string destination, List<long> blobHeadIds, List<string> fullPaths, bool overwrite)
        {
            try
            {
                // The copy limit sums every stored version (activeOnly false) of the selected
                // paths and counts their files. The disk check then asks whether that many bytes
                // added to the current total would pass the configured storage limit.
                if (await ExceedsCopyLimitAsync(fullPaths))
                {
                    return new ResponseResult("Allowed amount of files or allowed data volume to copy exceeded.", statusCode: 400);
                }

                if (await ExceedsDiskspaceAsync(fullPaths))
                {
                    return new ResponseResult("Not enough diskspace available.", statusCode: 400);
                }

                List<string> existingFiles = new();
                List<FileManagementBlobHead> copiedFiles = new();
                // Storage names of destination files that are being overwritten. They are deleted
                // only after the database commit succeeds, so a failed save still leaves the old
                // content in storage, matching the records that were not removed.
                List<string> filesToDelete = new();

                foreach (long id in blobHeadIds)
                {
                    // The source head is loaded with its versions because CopyFile clones each
                    // version row from srcHead.Versions.
                    FileManagementBlobHead srcHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetBlobHeadWithVersionsAsync(id);
                    FileManagementBlobHead dstHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(destination, srcHead.Filename);

                    if (dstHead != null && !overwrite)
                    {
                        existingFiles.Add(srcHead.Filename);
                    }
                    else
                    {
                        // Overwriting replaces the whole destination entry. For a directory, every
                        // descendant file under its path plus name plus "/" is queued for storage
                        // deletion. For a file, only its own unique name is queued. The record is
                        // then removed by location.
                        if (dstHead != null)
                        {
                            if (dstHead.IsDirectory)
                            {
                                List<FileManagementBlobHead> allDstChildren = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(dstHead.Path + dstHead.Filename + "/");
                                filesToDelete.AddRange(allDstChildren.Where(c => !c.IsDirectory).Select(c => c.UniqueNameOnDisk));
                            }
                            else
                            {
                                filesToDelete.Add(dstHead.UniqueNameOnDisk);
                            }

                            await _obdenixDatabase.FileManagementBlobHeadRepository.RemoveByLocationAsync(dstHead.Path, dstHead.Filename);
                        }

                        // CopyDirectory returns the copied directory head followed by a copy of
                        // every descendant directory and file, and it rebases their paths onto the
                        // destination.
                        if (srcHead.IsDirectory)
                        {
                            List<FileManagementBlobHead> children = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesWithVersionsAsync(srcHead.Path + srcHead.Filename + "/");
                            copiedFiles.AddRange(CopyDirectory(srcHead, children, destination));
                        }
                        else
                        {
                            copiedFiles.Add(CopyFile(srcHead, destination));
                        }
                    }
                }

                // Each new head gets FullAccess rights derived from the destination path before
                // any storage work starts, so the rights are saved together with the heads in the
                // single commit below.
                foreach (FileManagementBlobHead head in copiedFiles)
                {
                    await _fileManagementAccessService.AssignAccessRightsAsync(head, destination, FileManagementAccessEnum.FullAccess);
                }

                // Only file heads have stored content. Directory copies exist only as database
                // records.
                foreach (FileManagementBlobHead head in copiedFiles)
                {
                    if(!head.IsDirectory)
                    {
                        await _storageService.CopyFileAsync(head);
                    }
                }

                // The database is written only after all storage copies have succeeded. An
                // exception in the storage loop skips the save and ends in one of the outer catch
                // blocks.
                _obdenixDatabase.FileManagementBlobHeadRepository.AddRange(copiedFiles);

                try
                {
                    // If this save fails, the storage copies made above no longer match any
                    // record. The catch block tries to delete them, and if that also fails it logs
                    // each name at Fatal level before returning 500.
                    await _obdenixDatabase.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    Log.Error("Failed saving changes to database. Trying to delete copied files from disk / azure blob storage again");

                    try
                    {
                        await _storageService.DeleteFilesAsync(copiedFiles.Select(f => f.UniqueNameOnDisk).ToList());
                    }
                    catch (Exception e2)
                    {
                        Log.Error(e2, e2.Message);

                        foreach (string filename in copiedFiles.Select(f => f.UniqueNameOnDisk))
                        {
                            Log.Fatal("Error removing copied file " + filename + " from disk after db update failed.");
                        }
                    }

                    return new ResponseResult("Unable to copy file(s).", statusCode: 500);
                }

                // At this point the commit has succeeded, so failing to delete overwritten content
                // does not change the outcome. Each name is only logged at Fatal level, and the
                // caller still receives the success response.
                try
                {
                    await _storageService.DeleteFilesAsync(filesToDelete);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);

                    foreach (string filename in filesToDelete)
                    {
                        Log.Fatal("Error removing overwritten file " + filename + " from disk after db update succeeded.");
                    }
                }

                FileManagementPasteResponse response = new()
                {
                    hasConflictingFiles = existingFiles.Count > 0,
                    conflictingFiles = existingFiles
                };

                return new ResponseResult<FileManagementPasteResponse>(data: response);
            }
            catch(IOException e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("One or more of the files are currently used.", statusCode: 500);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to copy files. One or more files might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        /// <summary>
        /// Creates a directory record only. Nothing is written to storage, because directories have
        /// no content. An empty or whitespace name gives 400.
        /// </summary>
        public async Task<ResponseResult> CreateDirectoryAsync(string path, string dirName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dirName))
                {
                    return new ResponseResult("Directory name can not be empty.", statusCode: 400);
                }

                // Any record at that path with that name blocks creation, whether it is a file or
                // a directory.
                FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, dirName);

                if (head is null)
                {
                    head = new()
                    {
                        Filename = dirName,
                        Path = path,
                        FileType = "",
                        Size = 0,
                        CreatedTime = DateTime.Now,
                        LastModifiedTime = DateTime.Now,
                        IsDirectory = true
                    };

                    // The new directory inherits FullAccess rights derived from its parent path.
                    // These are assigned before Add and SaveChangesAsync so that the record and
                    // its rights are committed together.
                    await _fileManagementAccessService.AssignAccessRightsAsync(head, head.Path, FileManagementAccessEnum.FullAccess);

                    _obdenixDatabase.FileManagementBlobHeadRepository.Add(head);
                    await _obdenixDatabase.SaveChangesAsync();
                }
                else
                {
                    return new ResponseResult("Directory with name " + dirName + " already exists. Your access rights might be insufficient to display it.", statusCode: 400);
                }

                // 201 carries no body, so the caller has to list the directory again to see the
                // new entry.
                return new ResponseResult(statusCode: 201);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to create directory.", statusCode: 500);
            }
        }

        /// <summary>
        /// Deletes the selected heads. A selected directory also takes its descendant file contents
        /// out of storage. Everything is refused when any selected file, or any file inside a
        /// selected directory, is used by a web runtime.
        /// </summary>
        public async Task<ResponseResult> DeleteFilesAsync(List<long> blobHeadIds)
        {
            try
            {
                // This check runs before any record is touched, so a 400 here means nothing was
                // removed.
                List<string> webRuntimeNames = await GetWebRuntimesUsingFilesAsync(blobHeadIds);
                if (webRuntimeNames.Count > 0)
                {
                    return new ResponseResult(BuildWebRuntimeInUseError(webRuntimeNames), statusCode: 400);
                }

                List<FileManagementBlobHead> headsToRemove = new();
                List<string> filesToRemoveFromDisk = new();
                foreach (long id in blobHeadIds)
                {
                    // RemoveByIdAsync returns the removed head, and its IsDirectory flag decides
                    // which storage names are collected for deletion.
                    FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.RemoveByIdAsync(id);

                    if (head.IsDirectory)
                    {
                        // The descendant listing uses the path plus the name, with no trailing
                        // slash, as its prefix. Only entries that are not directories contribute
                        // storage names.
                        List<FileManagementBlobHead> children = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(head.Path + head.Filename);

                        foreach (FileManagementBlobHead child in children)
                        {
                            if(!child.IsDirectory)
                            {
                                filesToRemoveFromDisk.Add(child.UniqueNameOnDisk);
                            }
                        }
                        
                        continue;
                    }
                    else
                    {
                        filesToRemoveFromDisk.Add(head.UniqueNameOnDisk);
                    }
                }

                // Storage is deleted before SaveChangesAsync. If deletion throws, for example an
                // IOException for a file in use, the method returns before the database commit is
                // reached.
                await _storageService.DeleteFilesAsync(filesToRemoveFromDisk);

                await _obdenixDatabase.SaveChangesAsync();
                return new ResponseResult(statusCode: 200);
            }
            catch(IOException e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("One or more of the files are currently used.", statusCode: 500);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to delete file(s). One or more files might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        /// <summary>
        /// A single non-directory id returns the raw bytes of its active content. Several ids, or
        /// one directory, are packed into a zip by DownloadArchiveAsync. The limit check sums only
        /// active versions (activeOnly true). An empty headIds list throws on the index access and
        /// ends in the generic error result.
        /// </summary>
        public async Task<FileManagementDownloadResult> DownloadAsync(List<long> headIds, List<string> fullPaths)
        {
            try
            {
                if (await ExceedsDownloadLimitAsync(fullPaths))
                {
                    return new FileManagementDownloadResult
                    {
                        hasErrors = true,
                        error = "Requested files exceed download size limit."
                    };
                }

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headIds[0]);
                if (headIds.Count > 1 || blobHead.IsDirectory)
                {
                    return await DownloadArchiveAsync(headIds);
                }

                byte[] bytes = await _storageService.LoadFileAsync(blobHead.UniqueNameOnDisk);

                return new FileManagementDownloadResult()
                {
                    bytes = bytes,
                    contentType = "application/octet-stream",
                    filename = blobHead.Filename
                };
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new FileManagementDownloadResult
                {
                    hasErrors = true,
                    error = "Error downloading file"
                };
            }
        }

        /// <summary>
        /// The archive is built entirely in memory. The bytes are read only after the inner using
        /// block has disposed the ZipArchive, because the archive finishes writing its entries and
        /// central directory on dispose. Reading earlier would give an incomplete zip. leaveOpen
        /// true keeps the MemoryStream usable after that disposal.
        /// </summary>
        private async Task<FileManagementDownloadResult> DownloadArchiveAsync(List<long> headIds)
        {
            try
            {
                using (MemoryStream outputStream = new())
                {
                    using (ZipArchive archive = new(outputStream, ZipArchiveMode.Create, true))
                    {
                        foreach (long headId in headIds)
                        {
                            FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);
                            string filename = blobHead.Filename;
                            // A selected file becomes a top-level entry under its own name. A
                            // selected directory is expanded by AddDirectoryToArchiveAsync into
                            // entries whose names start with the directory name.
                            if (!blobHead.IsDirectory)
                            {
                                await AddFileToArchive(archive, blobHead, filename);
                            }
                            else
                            {
                                await AddDirectoryToArchiveAsync(archive, blobHead.Path, blobHead.Filename);
                            }
                        }
                    }

                    return new FileManagementDownloadResult()
                    {
                        bytes = outputStream.ToArray(),
                        contentType = "application/zip",
                        filename = "files.zip"
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new FileManagementDownloadResult
                {
                    hasErrors = true,
                    error = "Error downloading files."
                };
            }
        }

        /// <summary>
        /// Admins see every entry directly under prefix. Other users see only the entries their
        /// group can access, and the group is looked up from the session user id. If the user has
        /// no group, the null dereference lands in the catch block and returns 500.
        /// </summary>
        public async Task<ResponseResult> ListFilesAsync(string prefix = "")
        {
            try
            {
                List<FileManagementBlobHead> blobHeads;
                if (await UserIsAdminAsync())
                {
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListDirectoryAsync(prefix);
                }
                else
                {
                    int groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAccessableBlobHeadsAsync(prefix, groupId);
                }

                FileManagementListResponse response = new FileManagementListResponse();
                List<FileManagementFileResponse> fileResponses = new List<FileManagementFileResponse>();

                foreach (FileManagementBlobHead head in blobHeads)
                {
                    if (!head.IsDirectory)
                    {
                        // Listing dates use the day-first pattern, while GetDetailsAsync and the
                        // key-based listing use other formats.
                        fileResponses.Add(new FileManagementFileResponse(head, "dd.MM.yyyy, HH:mm:ss"));
                    }
                    else
                    {
                        // A directory's size is computed on demand by summing everything under its
                        // path plus name, counting all versions (activeOnly false), and it
                        // replaces the stored Size in the response.
                        long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(new List<string>() { head.Path + head.Filename }, false);
                        FileManagementFileResponse fileResponse = new FileManagementFileResponse(head, "dd.MM.yyyy, HH:mm:ss");
                        fileResponse.size = (int)size;
                        fileResponses.Add(fileResponse);
                    }
                }

                response.files = fileResponses;

                return new ResponseResult<FileManagementListResponse>(data: response, statusCode: 200);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to load files. Directory might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        /// <summary>
        /// Builds the folder tree for a sidebar from every directory below "/", filtered by the
        /// user's group unless the user is an admin. On failure the result carries a null status
        /// code rather than 500.
        /// </summary>
        public async Task<ResponseResult> GetHierarchyAsync()
        {
            try
            {
                List<FileManagementBlobHead> directories;

                if (await UserIsAdminAsync())
                {
                    directories = await _obdenixDatabase.FileManagementBlobHeadRepository.ListDirectoriesAsync("/");
                }
                else
                {
                    int groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
                    directories = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAccessableDirectoriesAsync(groupId, "/");
                }

                FileManagementHierarchyResponse response = new FileManagementHierarchyResponse
                {
                    root = BuildDirectoryHierarchy(directories)
                };

                return new ResponseResult<FileManagementHierarchyResponse>(data: response);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to load directory tree.", statusCode: null);
            }
        }

        /// <summary>
        /// Works in two passes. The first indexes every directory by its treeId. The second
        /// attaches each item to the item whose treeId equals its path. An item at "/", or one
        /// whose parent is not in the list (for example a parent the group cannot access), becomes
        /// a root. If two directories produce the same treeId, the later one replaces the earlier
        /// one in the index.
        /// </summary>
        private static List<FileManagementHierarchyItemResponse> BuildDirectoryHierarchy(List<FileManagementBlobHead> directories)
        {
            Dictionary<string, FileManagementHierarchyItemResponse> itemsByTreeId = new Dictionary<string, FileManagementHierarchyItemResponse>();

            foreach (FileManagementBlobHead directory in directories)
            {
                FileManagementHierarchyItemResponse responseItem = new FileManagementHierarchyItemResponse(directory);
                itemsByTreeId[responseItem.treeId] = responseItem;
            }

            List<FileManagementHierarchyItemResponse> roots = new List<FileManagementHierarchyItemResponse>();

            foreach (FileManagementHierarchyItemResponse item in itemsByTreeId.Values)
            {
                // The "/" test keeps top-level directories as roots even if some item happened to
                // use "/" as its treeId.
                if (item.path != "/" && itemsByTreeId.TryGetValue(item.path, out FileManagementHierarchyItemResponse parent))
                {
                    parent.child.Add(item);
                }
                else
                {
                    roots.Add(item);
                }
            }

            SortHierarchy(roots);

            return roots;
        }

        /// <summary>
        /// Sorts siblings by name case-insensitively using ordinal comparison, then recurses into
        /// each item's children, so every level of the tree is ordered.
        /// </summary>
        private static void SortHierarchy(List<FileManagementHierarchyItemResponse> items)
        {
            items.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));

            foreach (FileManagementHierarchyItemResponse item in items)
            {
                SortHierarchy(item.child);
            }
        }

        /// <summary>
        /// Works like ListFilesAsync but asks the repository to match searchString below prefix,
        /// case-sensitive only when requested. Directory hits also get their summed size.
        /// </summary>
        public async Task<ResponseResult> SearchFilesAsync(string prefix, string searchString, bool caseSensitive = false)
        {
            try
            {
                List<FileManagementBlobHead> blobHeads;
                if (await UserIsAdminAsync())
                {
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.SearchAsync(prefix, searchString, caseSensitive);
                }
                else
                {
                    int groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.SearchAccessableBlobHeadsAsync(prefix, groupId, searchString, caseSensitive);
                }

                FileManagementListResponse response = new FileManagementListResponse();
                List<FileManagementFileResponse> fileResponses = new List<FileManagementFileResponse>();

                foreach (FileManagementBlobHead head in blobHeads)
                {
                    if (!head.IsDirectory)
                    {
                        fileResponses.Add(new FileManagementFileResponse(head, "dd.MM.yyyy, HH:mm:ss"));
                    }
                    else
                    {
                        long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(new List<string>() { head.Path + head.Filename }, false);
                        FileManagementFileResponse fileResponse = new FileManagementFileResponse(head, "dd.MM.yyyy, HH:mm:ss");
                        fileResponse.size = (int)size;
                        fileResponses.Add(fileResponse);
                    }
                }

                response.files = fileResponses;

                return new ResponseResult<FileManagementListResponse>(data: response, statusCode: 200);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Search failed.", statusCode: 500);
            }
        }

        /// <summary>
        /// Handles an upload from the signed-in user. A write check on the existing file, or on its
        /// parent directory, comes first. Then the whole stream goes through UploadAsync. After a
        /// successful upload, differences for the newest version are calculated.
        /// </summary>
        public async Task<ResponseResult> UploadFileAsync(string path, string filename, Stream fileStream)
        {
            try
            {
                User user = await _obdenixDatabase.Users.GetUserAsync(_session.UserID);
                // Session uploads need FullAccess through the access service. A denial returns
                // 403, whereas the key-based upload returns 401.
                if (!await CanWriteUploadTargetAsync(path, filename, headId => _fileManagementAccessService.CheckAccessRightsAsync(headId, FileManagementAccessEnum.FullAccess)))
                {
                    return new ResponseResult("Unauthorized", statusCode: 403);
                }

                ResponseResult rspUpload;
                using (BinaryReader binReader = new BinaryReader(fileStream))
                {
                    // The whole stream is buffered in memory. The stream must report its Length,
                    // which means it must be seekable.
                    byte[] bytes = binReader.ReadBytes((int)fileStream.Length);

                    rspUpload = await UploadAsync(path, filename, bytes);
                }

                fileStream.Dispose();

                if (!rspUpload.HasErrors)
                {
                    // The head is looked up again by location because UploadAsync does not return
                    // it. For a brand-new file, this is the first point where its database id is
                    // known here.
                    FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);
                    await CalculateDifferencesAsync(head.FileManagementBlobHeadId);
                }

                return rspUpload;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to upload file.", statusCode: 500);
            }
        }

        /// <summary>
        /// Moves heads by rewriting their location records. No storage call is made for the moved
        /// items themselves. Storage is touched only to remove content that an overwrite replaced,
        /// and only after the database save. When overwrite is false, conflicts are reported in
        /// conflictingFiles as they are in CopyFilesAsync.
        /// </summary>
        public async Task<ResponseResult> MoveFilesAsync(string destination, List<long> blobHeadIds, bool overwrite)
        {
            try
            {
                List<string> existingFiles = new();
                List<string> filesToRemoveFromDisk = new();
                foreach (long id in blobHeadIds)
                {
                    FileManagementBlobHead srcHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(id);

                    // This stops a directory from being moved into its own subtree. For example, a
                    // source at "/a/" named "b" gives "/a/b/", so a destination of "/a/b/c/"
                    // returns 400 without reaching SaveChangesAsync in this method.
                    if (destination.StartsWith(srcHead.Path + srcHead.Filename + "/"))
                    {
                        return new ResponseResult("Destination cant be subdirectory of source (" + srcHead.Filename + ").", statusCode: 400);
                    }

                    FileManagementBlobHead dstHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(destination, srcHead.Filename);
                    if (dstHead != null && !overwrite)
                    {
                        existingFiles.Add(srcHead.Filename);
                    }
                    else
                    { 
                        if (dstHead != null)
                        {
                            // As in CopyFilesAsync, overwriting a directory queues every
                            // descendant file's storage name, and the destination record is then
                            // removed by location.
                            if (dstHead.IsDirectory)
                            {
                                List<FileManagementBlobHead> allDstChildren = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(dstHead.Path + dstHead.Filename + "/");
                                filesToRemoveFromDisk.AddRange(allDstChildren.Where(c => !c.IsDirectory).Select(c => c.UniqueNameOnDisk));
                            }
                            else
                            {
                                filesToRemoveFromDisk.Add(dstHead.UniqueNameOnDisk);
                            }

                            await _obdenixDatabase.FileManagementBlobHeadRepository.RemoveByLocationAsync(dstHead.Path, dstHead.Filename);
                        }

                        FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.MoveLocationAsync(srcHead, destination);
                        // Access rights are recalculated for the moved head after it has moved, so
                        // they reflect the new location.
                        await _fileManagementAccessService.ModifyAccessRightsAsync(head.FileManagementBlobHeadId);
                    }
                }

                // A single save commits every removal and move from the loop. Storage cleanup
                // follows only after the save succeeds.
                await _obdenixDatabase.SaveChangesAsync();

                try
                {
                    await _storageService.DeleteFilesAsync(filesToRemoveFromDisk);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);

                    foreach (string filename in filesToRemoveFromDisk)
                    {
                        Log.Fatal("Error removing overwritten file " + filename + " from disk after move succeeded.");
                    }
                }

                FileManagementPasteResponse response = new()
                {
                    hasConflictingFiles = existingFiles.Count > 0,
                    conflictingFiles = existingFiles
                };

                return new ResponseResult<FileManagementPasteResponse>(data: response);
            }
            catch(IOException e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("One or more of the files are currently used.", statusCode: 500);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to move files. One or more files might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        /// <summary>
        /// Renames within the same parent path. The rename is refused with 400 when any entry there
        /// already has newName. An empty or whitespace name is rejected first. Success returns 204
        /// with no body.
        /// </summary>
        public async Task<ResponseResult> RenameFileAsync(long headId, string newName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(newName))
                {
                    return new ResponseResult("Filename can not be empty.", statusCode: 400);
                }

                FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);
                FileManagementBlobHead existingHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(head.Path, newName);

                if (existingHead == null)
                {
                    head = await _obdenixDatabase.FileManagementBlobHeadRepository.RenameAsync(head.Path, head.Filename, newName);

                    await _obdenixDatabase.SaveChangesAsync();
                }
                else
                {
                    return new ResponseResult("File with name " + newName + " already exists.", statusCode: 400);
                }

                return new ResponseResult(statusCode: 204);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to rename file. The file might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        public async Task<ResponseResult> GetDetailsAsync(long headId)
        {
            try
            {
                FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                if (head.IsDirectory)
                {
                    long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(new List<string>
                {
                    head.Path + head.Filename
                }, false);

                    // For a directory, Size is set on the loaded entity to the sum of everything
                    // below it, for the response only. No save follows in this method.
                    head.Size = (int)size;
                }

                // Details use an ISO-style timestamp pattern, unlike the day-first pattern in
                // listings.
                return new ResponseResult<FileManagementFileResponse>(data: new FileManagementFileResponse(head, "yyyy-MM-ddTHH:mm:ssZ"), statusCode: 200);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error getting details. One or more files might be deleted. Please refresh your filebrowser.", statusCode: 500);
            }
        }

        /// <summary>
        /// Reports three figures: total stored bytes across all versions, bytes of active versions
        /// only, and the allowed total. The limit setting is read in gigabytes and multiplied by
        /// 1000000000. Unlike ExceedsDiskspaceAsync, a missing setting or a value that double.Parse
        /// cannot read under the current culture throws here and produces the error result.
        /// </summary>
        public async Task<ResponseResult> GetDiskUsageAsync()
        {
            try
            {
                long activeVersionDiskUsage = await _obdenixDatabase.FileManagementBlobHeadRepository.SumTotalActiveVersionSizeAsync();
                long usage = await _obdenixDatabase.FileManagementBlobHeadRepository.SumTotalSizeAsync();
                long allowed = (long)(double.Parse((await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "FileStorageLimit")).SettingValue) * 1000000000);
                
                return new ResponseResult<FileManagementDiskUsageResponse>(data: new FileManagementDiskUsageResponse(usage, activeVersionDiskUsage, allowed));
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return new ResponseResult("Error getting disk usage.");
            }
        }

        /// <summary>
        /// Returns the boxes assigned to the user's group that are currently registered in the
        /// static ObdenixBoxesPool and in the Working state.
        /// </summary>
        public async Task<ResponseResult> GetActiveBoxesAsync()
        {
            try
            {
                UserGroup group = await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID);

                IEnumerable<Box> availableBoxes = await _obdenixDatabase.Boxes.GetAllByUserGroupAsync(group.UserGroupId);
                // ContainsKey is checked before the indexer so that boxes missing from the pool
                // are filtered out instead of throwing.
                availableBoxes = availableBoxes
                    .Where(b => ObdenixBoxesPool.Boxes.ContainsKey(b.BoxId) && ObdenixBoxesPool.Boxes[b.BoxId].State == EObdenixBoxState.Working).ToList();

                FileManagementAvailableBoxesResponse response = new FileManagementAvailableBoxesResponse();
                response.boxes = availableBoxes.Select(b => new BoxItemResponse(b)).ToList();

                return new ResponseResult<FileManagementAvailableBoxesResponse>(data: response);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error getting available Obdenix Boxes.");
            }
        }

        /// <summary>
        /// A blobId of 0 selects the head's current active version through GetByBlobHeadIdAsync.
        /// Any other value loads that specific version. Errors are logged and rethrown, so the
        /// caller sees the original exception.
        /// </summary>
        public async Task<byte[]> GetPbmxThumbnailAsync(long blobHeadId, long blobId = 0)
        {
            try
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blobHeadId);
                FileManagementBlob blob;
                if (blobId != 0)
                {
                    blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(blobId);
                }
                else
                {
                    blob = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(blobHeadId);
                }

                return await LoadPbmxThumnailAsync(blobHead, blob);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the raw stored bytes of the chosen version, the active one when blobId is 0,
        /// with no check on the file type. Exceptions are rethrown after logging.
        /// </summary>
        public async Task<byte[]> GetImagePreviewAsync(long blobHeadId, long blobId = 0)
        {
            try
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blobHeadId);
                FileManagementBlob blob;
                if (blobId != 0)
                {
                    blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(blobId);
                }
                else
                {
                    blob = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(blobHeadId);
                }

                return await _storageService.LoadVersionAsync(blobHead.UniqueNameOnDisk, GetBlobVersionId(blob));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists all versions of a head with their combined size, which is the storage cost of the
        /// file's whole history. A missing head gives 404.
        /// </summary>
        public async Task<ResponseResult> GetFileVersionsAsync(long headId)
        {
            try
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                if (blobHead != null)
                {
                    List<FileManagementBlob> versions = await _obdenixDatabase.FileManagementBlobRepository.GetBlobVersionsByBlobHeadIdAsync(blobHead.FileManagementBlobHeadId);
                    FileManagementVersionListResponse response = new FileManagementVersionListResponse
                    {
                        filename = blobHead.Filename,
                        path = blobHead.Path,
                        cumulativeSize = versions.Sum(b => b.Size),
                        versions = versions.Select(v => new FileManagementVersion(v)).ToList(),
                        fileType = blobHead.FileType
                    };

                    return new ResponseResult<FileManagementVersionListResponse>(data: response);
                }

                return new ResponseResult("File not found.", statusCode: 404);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return new ResponseResult("Unable to load versions. The file might be deleted. Please refresh your filebrowser.");
            }
        }

        /// <summary>
        /// Switches which version of a file is active. The database is updated first and storage
        /// second, and a storage failure triggers a second save that restores the previous active
        /// flags and head size.
        /// </summary>
        public async Task<ResponseResult> SetFileActiveVersionAsync(long versionId)
        {
            try
            {
                FileManagementBlob newActiveVersion = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(versionId);

                // A missing version and a version without Edit rights both give the same 404, so
                // the response does not tell them apart.
                if (newActiveVersion == null || !await _fileManagementAccessService.CheckAccessRightsAsync(newActiveVersion.FileManagementBlobHeadId, FileManagementAccessEnum.Edit))
                {
                    return new ResponseResult("The requested file version was not found.", statusCode: 404);
                }

                FileManagementBlob currentActiveVersion = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(newActiveVersion.FileManagementBlobHeadId);

                // When the requested version is already active, success is returned without any
                // database or storage writes.
                if (currentActiveVersion != null && currentActiveVersion.FileManagementBlobId == newActiveVersion.FileManagementBlobId)
                {
                    return new ResponseResult<bool>(data: true);
                }

                newActiveVersion.IsActive = true;
                currentActiveVersion.IsActive = false;
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(newActiveVersion.FileManagementBlobHeadId);
                // The head's Size follows the active version, so listings show the size of the
                // content that is currently served.
                blobHead.Size = newActiveVersion.Size;

                _obdenixDatabase.FileManagementBlobHeadRepository.Update(blobHead);
                _obdenixDatabase.FileManagementBlobRepository.Update(currentActiveVersion);
                _obdenixDatabase.FileManagementBlobRepository.Update(newActiveVersion);

                await _obdenixDatabase.SaveChangesAsync();

                bool activeStatusChanged = true;

                try
                {
                    // The storage key for the version is its content hash in hex, so storage
                    // switches to the version whose bytes produced that hash.
                    await _storageService.SetVersionActiveAsync(blobHead.UniqueNameOnDisk, GetBlobVersionId(newActiveVersion));
                }
                catch (Exception e)
                {
                    Log.Error("Error changing active version. Reverting database changes...");
                    Log.Error(e, e.Message);

                    activeStatusChanged = false;
                }

                if (!activeStatusChanged)
                {
                    newActiveVersion.IsActive = false;
                    currentActiveVersion.IsActive = true;
                    blobHead.Size = currentActiveVersion.Size;

                    _obdenixDatabase.FileManagementBlobHeadRepository.Update(blobHead);
                    _obdenixDatabase.FileManagementBlobRepository.Update(currentActiveVersion);
                    _obdenixDatabase.FileManagementBlobRepository.Update(newActiveVersion);

                    await _obdenixDatabase.SaveChangesAsync();

                    return new ResponseResult("Error changing active version.");
                }

                return new ResponseResult<bool>(data: true);
            }
            catch(IOException e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("One or more of the files are currently used.");
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return new ResponseResult("Unable to set version active. The file or version might be deleted. Please refresh your filebrowser.");
            }
        }

        /// <summary>
        /// Downloads one specific version. It needs Read rights on the version's head, and missing
        /// versions and denied ones produce the same "not found" result.
        /// </summary>
        public async Task<FileManagementDownloadResult> DownloadFileVersionAsync(long versionId)
        {
            try
            {
                FileManagementBlob blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(versionId);

                if (blob == null || !await _fileManagementAccessService.CheckAccessRightsAsync(blob.FileManagementBlobHeadId, FileManagementAccessEnum.Read))
                {
                    return new FileManagementDownloadResult
                    {
                        hasErrors = true,
                        error = "File version not found."
                    };
                }

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blob.FileManagementBlobHeadId);
                string storageVersionId = GetBlobVersionId(blob);
                byte[] bytes = await _storageService.LoadVersionAsync(blobHead.UniqueNameOnDisk, storageVersionId);

                return new FileManagementDownloadResult()
                {
                    bytes = bytes,
                    filename = blobHead.Filename,
                    contentType = "application/octet-stream"
                };
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return new FileManagementDownloadResult
                {
                    hasErrors = true,
                    error = "Error downloading file version."
                };
            }
        }

        /// <summary>
        /// Deletes one inactive version from both the database and storage. The active version
        /// cannot be deleted and gives 400.
        /// </summary>
        public async Task<ResponseResult> DeleteFileVersionAsync(long versionId)
        {
            try
            {
                FileManagementBlob blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(versionId);

                if (blob == null || !await _fileManagementAccessService.CheckAccessRightsAsync(blob.FileManagementBlobHeadId, FileManagementAccessEnum.Edit))
                {
                    return new ResponseResult("The requested file version was not found.", statusCode: 404);
                }

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blob.FileManagementBlobHeadId);

                if (!blob.IsActive)
                {
                    _obdenixDatabase.FileManagementBlobRepository.Remove(blob);

                    string version = GetBlobVersionId(blob);
                    // The successor is looked up before the save while the deleted row still
                    // exists, because its stored differences were calculated against the version
                    // being removed.
                    FileManagementBlob successor = await _obdenixDatabase.FileManagementBlobRepository.GetSuccessorVersionAsync(blobHead.FileManagementBlobHeadId, versionId);
                    // Storage deletion comes before SaveChangesAsync. If it throws, the tracked
                    // removal is not committed in this method.
                    await _storageService.DeleteVersionAsync(blobHead.UniqueNameOnDisk, version);

                    await _obdenixDatabase.SaveChangesAsync();

                    if (successor != null)
                    {
                        // The successor's predecessor has changed, so its differences are
                        // recalculated with overwrite true. Without overwrite, the cached diff
                        // against the deleted version would be kept.
                        await CalculateDifferencesAsync(blobHead.FileManagementBlobHeadId, successor.FileManagementBlobId, overwrite: true);
                    }

                    return new ResponseResult<bool>(data: true);
                }

                return new ResponseResult("Deleting the active version isn't allowed.", statusCode: 400);
            }
            catch (IOException e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("One or more of the files are currently used.");
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return new ResponseResult("Unable to delete version. The file or version might be deleted. Please refresh your filebrowser.");
            }
        }

        /// <summary>
        /// Makes sure a version has cached differences and returns it. CalculateDifferencesAsync is
        /// called without overwrite, so an existing diff is reused. The blob is then loaded again
        /// to read what was stored. A null Differences, for example for a file type that gets no
        /// diffs, yields the error message.
        /// </summary>
        public async Task<ResponseResult> GetVersionDifferenceAsync(long versionId)
        {
            try
            {
                FileManagementBlob blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(versionId);

                if (blob == null || !await _fileManagementAccessService.CheckAccessRightsAsync(blob.FileManagementBlobHeadId, FileManagementAccessEnum.Read))
                {
                    return new ResponseResult("The requested file version was not found.", statusCode: 404);
                }

                await CalculateDifferencesAsync(blob.FileManagementBlobHeadId, blob.FileManagementBlobId);

                blob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(versionId);

                if (blob.Differences != null)
                {
                    return new ResponseResult<FileManagementVersion>(data: new FileManagementVersion(blob));
                }

                return new ResponseResult("Error calculating difference");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error calculating difference");
            }
        }

        /// <summary>
        /// Splits a full path into its directory part (ending in "/") and its last segment. When
        /// name is already at the end of path, path is used unchanged. Otherwise name replaces the
        /// last segment or is appended after a trailing "/". With name "" the first branch always
        /// applies, so "/docs/a.txt" becomes fixedPath "/docs/" and fixedName "a.txt".
        /// </summary>
        private void FixPath(string path, string name, out string fixedPath, out string fixedName)
        {
            string newPath;

            if (path.EndsWith(name))
            {
                newPath = path;
            }
            else
            {
                if (!path.EndsWith("/"))
                {
                    newPath = path.Substring(0, path.LastIndexOf("/") + 1) + name;
                }
                else
                {
                    newPath = path + name;
                }
            }

            string[] paths = newPath.Split("/");
            fixedName = paths[paths.Length - 1];
            // The final name comes from Path.GetFileName, which also treats "\" as a separator on
            // Windows.
            fixedName = Path.GetFileName(newPath);
            fixedPath = newPath.Substring(0, newPath.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// A copy is refused when the selected paths hold more than 100000000 bytes across all
        /// versions, or more than 100 files.
        /// </summary>
        private async Task<bool> ExceedsCopyLimitAsync(List<string> fullPaths)
        {
            long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(fullPaths, false);
            int numFiles = await _obdenixDatabase.FileManagementBlobHeadRepository.SumFilesAsync(fullPaths);

            return size > 100000000 || numFiles > 100;
        }

        /// <summary>
        /// A download is refused when the active versions of the selected paths exceed 100000000
        /// bytes, or when they contain more than 300 files. Older versions are ignored because only
        /// active content is sent.
        /// </summary>
        private async Task<bool> ExceedsDownloadLimitAsync(List<string> fullPaths)
        {
            long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(fullPaths, activeOnly: true);
            int numFiles = await _obdenixDatabase.FileManagementBlobHeadRepository.SumFilesAsync(fullPaths);

            return size > 100000000 || numFiles > 300;
        }

        /// <summary>
        /// Compares the current total (all versions) plus sizeToAdd against the configured limit. A
        /// missing, blank or unparsable "FileStorageLimit" setting means no limit, so the method
        /// returns false.
        /// </summary>
        private async Task<bool> ExceedsDiskspaceAsync(long sizeToAdd)
        {
            long currentSize = await _obdenixDatabase.FileManagementBlobHeadRepository.SumTotalSizeAsync();
            string rawLimit = (await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "FileStorageLimit"))?.SettingValue;

            if (string.IsNullOrWhiteSpace(rawLimit))
            {
                return false;
            }

            // The setting is parsed with the invariant culture, so "2.5" is read as two and a
            // half, whatever the server's locale.
            if (!double.TryParse(rawLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out double limitInGb))
            {
                Log.Warning($"Setting 'FileStorageLimit' has the unusable value '{rawLimit}'. Treating the file storage as unlimited.");
                return false;
            }

            // Converts gigabytes to bytes using 1000000000 per gigabyte. For example, "2.5" gives
            // 2500000000, so a current total of 2400000000 plus an upload of 200000000 reaches
            // 2600000000 and is refused.
            long allowed = (long)(limitInGb * 1000000000);

            return (currentSize + sizeToAdd) > allowed;
        }

        /// <summary>
        /// Adds the total size of all versions below fullPaths, which is what a copy would
        /// duplicate in storage.
        /// </summary>
        private async Task<bool> ExceedsDiskspaceAsync(List<string> fullPaths)
        {
            long sizeToAdd = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(fullPaths, false);

            return await ExceedsDiskspaceAsync(sizeToAdd);
        }

        /// <summary>
        /// This is the single entry point for writing content. It normalizes the path, validates
        /// the path and filename, checks disk space and resolves the username. It then picks one of
        /// three paths: a new file, an existing version reactivated because the bytes match, or a
        /// new version. orgId is passed down but the new head does not store it. groupKey, when
        /// present, selects group-based access rights for a new file.
        /// </summary>
        private async Task<ResponseResult> UploadAsync(string path, string filename, byte[] bytes, int orgId = 0, string username = "", string groupKey = "")
        {
            try
            {
                // Normalizes the path to a leading and trailing "/", so "docs" becomes "/docs/",
                // which is the form that path columns and GetByLocationAsync use.
                if(!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                // ValidatePath requires both a legal shape and an existing parent directory
                // record, so an upload cannot create missing folders on the fly.
                if (!(await ValidatePath(path)))
                {
                    return new ResponseResult("Invalid path.", statusCode: 400);
                }

                if(!ValidateFileName(filename))
                {
                    return new ResponseResult("Invalid filename.", statusCode: 400);
                }

                // The check counts the full upload size even when it becomes a new version of an
                // existing file, because older versions stay stored alongside it.
                if (await ExceedsDiskspaceAsync(bytes.Length))
                {
                    return new ResponseResult("Not enough diskspace available.", statusCode: 400);
                }

                // Session uploads pass no username, so it is taken from the session user, with a
                // fixed placeholder when that user is not found.
                if (string.IsNullOrEmpty(username))
                {
                    User user = await _obdenixDatabase.Users.GetAsync(_session.UserID);
                    username = user?.UserName ?? "Unknown user";
                }

                FileManagementBlobHead blobhead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);
                bool isNewFile = blobhead is null;

                // The SHA1 hash is stored on the version and also, via GetBlobVersionId, serves as
                // the version id in storage. Two versions with identical bytes would therefore
                // share the same storage id.
                byte[] hash = ComputeHash(bytes);
                FileManagementBlob existingVersionWithSameContent = null;
                if (!isNewFile)
                {
                    // Only an existing file is searched for a version with the same hash. A match
                    // means the bytes were uploaded before, and that version is reactivated
                    // instead of stored again.
                    existingVersionWithSameContent = await _obdenixDatabase.FileManagementBlobRepository.GetByContentHashAsync(hash, blobhead.FileManagementBlobHeadId);
                }

                ResponseResult response;
                // The else-if repeats !isNewFile only as a restatement; the three branches are new
                // file, known content and new content.
                if (isNewFile)
                {
                    string filetype = Path.GetExtension(filename);
                    blobhead = CreateBlobHeadEntry(filename, path, filetype, bytes.Length, orgId);
                    FileManagementBlob blob = CreateBlobEntry(hash, bytes.Length, username);
                    response = await UploadNewFileAsync(blobhead, blob, bytes, groupKey);
                }
                else if (!isNewFile && existingVersionWithSameContent != null)
                {
                    response = await SetExistingVersionActiveAsync(blobhead, existingVersionWithSameContent);
                }
                else
                {
                    FileManagementBlob blob = CreateBlobEntry(hash, bytes.Length, username);
                    response = await UploadNewFileVersionAsync(blobhead, blob, bytes);
                }

                // After a successful upload of a .pbmx file, the box group applications that use
                // this head are flagged as having uploads pending. This is saved separately from
                // the upload itself.
                if (blobhead != null && !response.HasErrors && IsPbmx(blobhead))
                {
                    await _obdenixDatabase.BoxGroupApplicationRepository.SetAppUploadsPendingByBlobHeadId(blobhead.FileManagementBlobHeadId);
                    await _obdenixDatabase.SaveChangesAsync();
                }

                return response;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult("Error uploading file");
            }
        }

        /// <summary>
        /// Computes the 20-byte SHA1 digest that identifies content for deduplication and storage
        /// versioning.
        /// </summary>
        private byte[] ComputeHash(byte[] bytes)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Expands the selection into file head ids before asking the web runtime service which
        /// runtimes reference them. Directories contribute every descendant file and ids with no
        /// head are skipped. A missing service, or a null or empty list, returns an empty list,
        /// which callers treat as "not in use".
        /// </summary>
        private async Task<List<string>> GetWebRuntimesUsingFilesAsync(List<long> blobHeadIds)
        {
            IWebRuntimeService webRuntimeService = _services.GetService<IWebRuntimeService>();
            if (webRuntimeService == null || blobHeadIds == null || blobHeadIds.Count == 0)
            {
                return new List<string>();
            }

            List<long> fileIds = new List<long>();

            foreach (long headId in blobHeadIds)
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                if (blobHead is null)
                {
                    continue;
                }

                if (blobHead.IsDirectory)
                {
                    // The descendant listing uses the path plus the name with no trailing slash,
                    // the same prefix form that DeleteFilesAsync uses for its removal.
                    List<FileManagementBlobHead> children = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(blobHead.Path + blobHead.Filename);
                    fileIds.AddRange(children.Where(child => !child.IsDirectory).Select(child => child.FileManagementBlobHeadId));
                }
                else
                {
                    fileIds.Add(headId);
                }
            }

            return await webRuntimeService.GetWebRuntimeNamesForFilesAsync(fileIds);
        }

        /// <summary>
        /// Quotes each runtime name and joins them with ", ". One name produces the singular
        /// message. Two names such as A and B produce the plural message listing "A", "B".
        /// </summary>
        private static string BuildWebRuntimeInUseError(List<string> webRuntimeNames)
        {
            string quotedNames = string.Join(", ", webRuntimeNames.Select(name => $"\"{name}\""));
            if (webRuntimeNames.Count == 1)
            {
                return $"This file cannot be deleted because it is used by the Obdenix LINK {quotedNames}. Delete the Obdenix LINK first.";
            }

            return $"This file cannot be deleted because it is used by the Obdenix LINKs {quotedNames}. Delete them first.";
        }

        /// <summary>
        /// A new version is created as active. Its Version timestamp is local time, and
        /// DeleteLimitExceedingVersions uses that timestamp as the ordering key when it picks the
        /// oldest versions.
        /// </summary>
        private FileManagementBlob CreateBlobEntry(byte[] hash, int size, string username)
        {
            return new FileManagementBlob()
            {
                Version = DateTime.Now,
                ContentHash = hash,
                IsActive = true,
                Size = size,
                User = username
            };
        }

        /// <summary>
        /// Builds an unsaved file head with its creation and modification time set to now.
        /// UniqueNameOnDisk is left for UploadNewFileAsync to fill in from storage.
        /// </summary>
        private FileManagementBlobHead CreateBlobHeadEntry(string filename, string path, string filetype, int size, int orgId = 0)
        {
            return new FileManagementBlobHead()
            {
                Filename = filename,
                Path = path,
                FileType = filetype,
                IsDirectory = false,
                Size = size,
                CreatedTime = DateTime.Now,
                LastModifiedTime = DateTime.Now
            };
        }

        /// <summary>
        /// For a new file, storage is written first because storage returns the unique name that
        /// the head has to record. The head, its first version and its access rights are then saved
        /// together. If the save fails, the stored file is deleted again. A storage
        /// FileManagementException message is passed through to the caller with a null status code.
        /// </summary>
        private async Task<ResponseResult> UploadNewFileAsync(FileManagementBlobHead head, FileManagementBlob blob, byte[] bytes, string groupKey = "")
        {
            blob.Head = head;
            string uniqueName;
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    // When the head has no unique name yet, its filename is passed as the name
                    // hint. Storage decides the final unique name and returns it.
                    uniqueName = await _storageService.SaveFileAsync(head.UniqueNameOnDisk ?? head.Filename, ms, newFile: true);
                }
            }
            catch (FileManagementException e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(e.Message, statusCode: null);
            }
            head.UniqueNameOnDisk = uniqueName;

            _obdenixDatabase.FileManagementBlobHeadRepository.Add(head);
            _obdenixDatabase.FileManagementBlobRepository.Add(blob);

            // Key-based uploads grant FullAccess to the caller's group. Session uploads derive
            // rights from the parent path.
            if (!string.IsNullOrEmpty(groupKey))
            {
                await _fileManagementAccessService.AssignAccessRightsByUserGroupKeyAsync(head, groupKey, FileManagementAccessEnum.FullAccess);
            }
            else
            {
                await _fileManagementAccessService.AssignAccessRightsAsync(head, head.Path, FileManagementAccessEnum.FullAccess);
            }

            bool changesSaved = true;

            try
            {
                await _obdenixDatabase.SaveChangesAsync();
            }
            catch (Exception e)
            {
                Log.Error("Failed saving changes to database after saving file to disk / azure blob storage. Trying to remove file again...");
                Log.Error(e, e.Message);

                changesSaved = false;
            }

            // Compensation for a failed save: the stored content is removed so that no
            // unreferenced file remains. Either way the caller receives an error, and a failed
            // deletion is only logged.
            if(!changesSaved)
            {
                try
                {
                    await _storageService.DeleteFileAsync(uniqueName);
                    return new ResponseResult("Error uploading file.");
                }
                catch (Exception)
                {
                    Log.Error("Error deleting file '" + uniqueName + "' from disk after database update failed.");
                    return new ResponseResult("Error uploading file.");
                }
            }

                return new ResponseResult<bool>(data: true);
        }

        /// <summary>
        /// Used when uploaded bytes match an older version of the same file. That version becomes
        /// active again instead of the content being stored a second time. The database is saved
        /// first and storage is switched second, with a revert save if storage fails.
        /// </summary>
        private async Task<ResponseResult> SetExistingVersionActiveAsync(FileManagementBlobHead head, FileManagementBlob existingVersion)
        {
            FileManagementBlob currentVersion = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(head.FileManagementBlobHeadId);
            if (currentVersion == null)
            {
                return new ResponseResult("Error uploading file.");
            }

            // Identical ids mean the upload matched the version that is already active, so nothing
            // changes.
            if (currentVersion.FileManagementBlobId == existingVersion.FileManagementBlobId)
            {
                return new ResponseResult<bool>(data: true); // Bytes are the same
            }
            else
            {
                currentVersion.IsActive = false;
                _obdenixDatabase.FileManagementBlobRepository.Update(currentVersion);

                existingVersion.IsActive = true;
                head.Size = existingVersion.Size;

                // The head's new Size is committed with this save even though head is not passed
                // to Update, because it is the tracked instance that UploadAsync loaded.
                await _obdenixDatabase.SaveChangesAsync();

                bool activeStatusChanged = true;

                try
                {
                    await _storageService.SetVersionActiveAsync(head.UniqueNameOnDisk, GetBlobVersionId(existingVersion));
                }
                catch (Exception e)
                {
                    Log.Error("Error changing active version. Reverting database changes...");
                    Log.Error(e, e.Message);

                    activeStatusChanged = false;
                }

                // The revert writes the previous flags and size back and saves them, so the
                // database again matches the version that storage still treats as active.
                if (!activeStatusChanged)
                {
                    existingVersion.IsActive = false;
                    currentVersion.IsActive = true;

                    head.Size = currentVersion.Size;

                    _obdenixDatabase.FileManagementBlobHeadRepository.Update(head);
                    _obdenixDatabase.FileManagementBlobRepository.Update(existingVersion);
                    _obdenixDatabase.FileManagementBlobRepository.Update(currentVersion);

                    await _obdenixDatabase.SaveChangesAsync();

                    return new ResponseResult("Error uploading file");
                }

                return new ResponseResult<bool>(data: true);
            }
        }

        /// <summary>
        /// Adds new content to an existing file. It first commits the deactivation of the current
        /// version and the new version row, then writes the bytes to storage. If storage fails, it
        /// removes the new row and reactivates the previous version. After success it prunes
        /// versions beyond the configured limit.
        /// </summary>
        private async Task<ResponseResult> UploadNewFileVersionAsync(FileManagementBlobHead head, FileManagementBlob blob, byte[] bytes)
        {
            var currentVersion = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(head.FileManagementBlobHeadId);
            if (currentVersion == null)
            {
                return new ResponseResult("Error uploading file.");
            }

            // The current active version is deactivated before the new one is added, so only the
            // new row is active after the save.
            currentVersion.IsActive = false;
            _obdenixDatabase.FileManagementBlobRepository.Update(currentVersion);

            head.LastModifiedTime = DateTime.Now;
            head.Size = blob.Size;

            blob.Head = head;

            _obdenixDatabase.FileManagementBlobHeadRepository.Update(head);
            _obdenixDatabase.FileManagementBlobRepository.Add(blob);

            await _obdenixDatabase.SaveChangesAsync();

            // The new version is reloaded as the head's active version so that the tracked entity
            // carries its generated id for the removal in the revert path.
            blob = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(head.FileManagementBlobHeadId);
            string errorMsg = null;

            bool fileSaved = true;

            try
            {
                using (var ms = new MemoryStream(bytes))
			    {
                    // newFile false tells storage that this is another version under the head's
                    // existing unique name rather than a new file.
                    await _storageService.SaveFileAsync(head.UniqueNameOnDisk ?? head.Filename, ms, newFile: false);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error saving file. Reverting database changes...");
                Log.Error(e, e.Message);

                fileSaved = false;
                if (e is FileManagementException feM)
                {
                    errorMsg = e.Message;
                }
            }

            // The revert restores the previous size and active flag and deletes the new version
            // row. A FileManagementException message from storage is returned as is, and other
            // failures use the generic text.
            if (!fileSaved)
            {
                head.Size = currentVersion.Size;

                currentVersion.IsActive = true;

                _obdenixDatabase.FileManagementBlobRepository.Remove(blob);
                _obdenixDatabase.FileManagementBlobRepository.Update(currentVersion);
                _obdenixDatabase.FileManagementBlobHeadRepository.Update(head);

                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult(errorMsg ?? "Error uploading file");
            }
            
            //Older versions deletion
            await DeleteLimitExceedingVersions(head);

            // This point is reached only after the storage write has succeeded. Pruning failures
            // are logged inside DeleteLimitExceedingVersions and do not turn the upload into an
            // error.
            return new ResponseResult<bool>(data: true);
        }

        /// <summary>
        /// Keeps at most "FileStorageVersionLimit" versions per file by deleting the oldest
        /// inactive ones from the database and from storage. A missing or unparsable setting falls
        /// back to 10. A limit of 0 or below disables pruning. Errors are logged and swallowed, so
        /// this method never throws to its caller.
        /// </summary>
        public async Task DeleteLimitExceedingVersions(FileManagementBlobHead head)
        {
            try
            {
                var limitSetting = (await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "FileStorageVersionLimit"))?.SettingValue;
                int limitValue = 10;

                if (string.IsNullOrWhiteSpace(limitSetting))
                {
                    Log.Warning($"Setting 'FileStorageVersionLimit' is missing. Keeping the built-in default of {limitValue} versions per file.");
                }
                else if (!int.TryParse(limitSetting, NumberStyles.Integer, CultureInfo.InvariantCulture, out limitValue))
                {
                    // int.TryParse sets its out value to 0 on failure, so the default has to be
                    // assigned again. Otherwise the failed parse would silently disable pruning.
                    limitValue = 10;
                    Log.Warning($"Setting 'FileStorageVersionLimit' has the unusable value '{limitSetting}'. Keeping the built-in default of {limitValue} versions per file.");
                }

                var blobHeadVersions = await _obdenixDatabase.FileManagementBlobRepository.GetBlobVersionsByBlobHeadIdAsync(head.FileManagementBlobHeadId);

                // Example: with 12 versions and a limit of 10, deleteVersionCount is 2, and the
                // two oldest inactive versions by Version timestamp are removed.
                if (limitValue > 0 && blobHeadVersions.Count > limitValue)
                {
                    var deleteVersionCount = blobHeadVersions.Count - limitValue;
                    var deleteVersions = blobHeadVersions.Where(v => v.IsActive == false).OrderBy(v => v.Version).ToList().GetRange(0, deleteVersionCount);

                    foreach (var deleteVersion in deleteVersions)
                    {
                        _obdenixDatabase.FileManagementBlobRepository.Remove(deleteVersion);
                        // Each storage version is deleted by its content-hash id while its row is
                        // removed. A single save then commits all the row removals.
                        await _storageService.DeleteVersionAsync(head.UniqueNameOnDisk, GetBlobVersionId(deleteVersion));
                    }

                    await _obdenixDatabase.SaveChangesAsync();
                }

                return;
            }
            catch (Exception e)
            {
                Log.Error("Error deleting version(s) exceeding version limit.");
                Log.Error(e, e.Message);

                return;
            }
        }

        /// <summary>
        /// Accepts "/" without a lookup. Any other path must have the normalized "/segment/.../"
        /// shape with none of the characters \ : * ? " &lt; &gt; | and no empty segments, and its
        /// last segment must exist as a directory record in its parent.
        /// </summary>
        private async Task<bool> ValidatePath(string path)
        {
            if(path == "/")
            {
                return true;
            }

            // The lookahead rejects a forbidden character anywhere in the path. The body requires
            // "/" followed by zero or more non-empty segments, each ending in "/", so "//" and a
            // missing trailing "/" both fail.
            string pattern = "^/(?!.*(?:\\\\|:|\\*|\\?|\"|<|>|\\|))([^/\\\\:*?\"<>|]+/)*$";
            if(!Regex.IsMatch(path, pattern))
            {
                return false;
            }

            // Example: "/a/b/" loses its trailing "/" to become "/a/b". The last segment is "b"
            // and the parent is "/a/", so the lookup checks for a directory named "b" in "/a/".
            path = path.Remove(path.LastIndexOf('/'));

            var paths = path.Split('/');
            var dirName = paths[paths.Length - 1];

            path = path.Substring(0, path.LastIndexOf('/') + 1);

            FileManagementBlobHead dir = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, dirName);

            return dir != null;
        }

        /// <summary>
        /// A filename must be non-null and at least one character long, with none of \ / : * ? "
        /// &lt; &gt; |. Whitespace-only names pass this check.
        /// </summary>
        private bool ValidateFileName(string name)
        {
            string pattern = "^[^\\\\/:*?\"<>|]+$";

            if(name == null)
            {
                return false;
            }

            return Regex.IsMatch(name, pattern);
        }

        /// <summary>
        /// Lowercase hex of the bytes, two characters per byte. For example, bytes 0x0A and 0xFF
        /// give "0aff".
        /// </summary>
        private string GetHexHash(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2"))).ToLower();
        }

        /// <summary>
        /// The storage version id is the hex form of the version's content hash, which links
        /// database version rows to stored versions.
        /// </summary>
        private string GetBlobVersionId(FileManagementBlob blob)
        {
            return GetHexHash(blob.ContentHash);
        }

        private bool IsPbmx(FileManagementBlobHead head)
        {
            return head.FileType == ".pbmx";
        }

        private bool IsPbax(FileManagementBlobHead head)
        {
            return head.FileType == ".pbax";
        }

        private bool IsPbfx(FileManagementBlobHead head)
        {
            return head.FileType == ".pbfx";
        }

        /// <summary>
        /// Thumbnails are read only from .pbmx and .pbax files, which carry a thumb.png entry
        /// inside their zip content.
        /// </summary>
        private bool HasThumbnail(FileManagementBlobHead head)
        {
            return IsPbmx(head) || IsPbax(head);
        }

        /// <summary>
        /// Version difference calculation runs only for these two extensions. Other file types get
        /// no diff.
        /// </summary>
        private bool IsObdenixFile(FileManagementBlobHead head)
        {
            return IsPbfx(head) || IsPbmx(head);
        }

        /// <summary>
        /// Reads one named entry from a zip-formatted stream into a byte array. A missing entry
        /// throws FileNotFoundException.
        /// </summary>
        private void ExtractPbmxEntry(Stream pbmxStream, string entryName, out byte[] bytes)
        {
            // leaveOpen true lets the same MemoryStream be opened as a zip again.
            // CalculateDifferencesAsync reads "Obdenix.json" and then "Manifest.xml" from the same
            // two streams.
            using (ZipArchive zip = new (pbmxStream, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = zip.GetEntry(entryName);
                if (entry != null)
                {
                    using (BinaryReader binReader = new(entry.Open()))
                    {
                        bytes = binReader.ReadBytes((int)entry.Length);
                        return;
                    }
                }
                throw new FileNotFoundException($"Missing {entryName} entry.");
            }
        }

        /// <summary>
        /// Two archive versions count as comparable only when both manifests name the same
        /// CreatedDesignerVersion. A missing element in either manifest counts as unequal, which
        /// makes CalculateDifferencesAsync report a version update instead of a detailed diff.
        /// </summary>
        private bool PbmxVersionIsEqual(Stream oldVersion, Stream newVersion)
        {
            ExtractPbmxEntry(oldVersion, "Manifest.xml", out byte[] oldManifest);
            ExtractPbmxEntry(newVersion, "Manifest.xml", out byte[] newManifest);

            string strOldManifest = Encoding.UTF8.GetString(oldManifest);
            string strNewManifest = Encoding.UTF8.GetString(newManifest);

            XmlDocument oldDoc = new XmlDocument();
            XmlDocument newDoc = new XmlDocument();

            oldDoc.LoadXml(strOldManifest);
            newDoc.LoadXml(strNewManifest);

            // The element is looked up under the document's first child node, so the manifest's
            // layout determines whether the value is found.
            string oldVersionCreatedVersion = oldDoc.FirstChild?["CreatedDesignerVersion"]?.InnerText;
            string newVersionCreatedVersion = newDoc.FirstChild?["CreatedDesignerVersion"]?.InnerText;

            return oldVersionCreatedVersion != null && newVersionCreatedVersion != null &&
                   oldVersionCreatedVersion == newVersionCreatedVersion;
        }

        /// <summary>
        /// Calculates and stores the diff between a version and its predecessor as JSON in the
        /// version's Differences column. blobId -1 selects the newest version. An existing diff is
        /// kept unless overwrite is true. There are three outcomes: detailed sections when both
        /// manifests share a designer version, IsVersionUpdate when they differ, and
        /// IsInitialVersion when there is no predecessor. All errors are logged and swallowed.
        /// </summary>
        private async Task CalculateDifferencesAsync(long blobHeadId, long blobId = -1, bool overwrite = false)
        {
            try
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blobHeadId);

                if (!IsObdenixFile(blobHead))
                {
                    return;
                }

                FileManagementBlob newBlob;
                if (blobId == -1)
                {
                    newBlob = await _obdenixDatabase.FileManagementBlobRepository.GetNewestVersionAsync(blobHeadId);
                    blobId = newBlob.FileManagementBlobId;
                }
                else
                {
                    newBlob = await _obdenixDatabase.FileManagementBlobRepository.GetAsync(blobId);
                }

                // The predecessor is resolved relative to blobId. After a version is deleted, this
                // returns a different row, which is why DeleteFileVersionAsync recalculates with
                // overwrite.
                FileManagementBlob oldBlob = await _obdenixDatabase.FileManagementBlobRepository.GetPredecessorVersionAsync(blobHeadId, blobId);

                FileManagementVersionDiffResponse differences = new FileManagementVersionDiffResponse();

                // The cached diff is returned early, and this runs before any storage load, so
                // repeated calls cost only the database reads above.
                if (newBlob is not null && newBlob.Differences != null && !overwrite)
                {
                    return;
                }

                string serializedDifferences, oldVersionId, newVersionId;
                if (newBlob is not null && oldBlob is not null)
                {
                    oldVersionId = GetBlobVersionId(oldBlob);
                    newVersionId = GetBlobVersionId(newBlob);

                    byte[] oldVersion = await _storageService.LoadVersionAsync(blobHead.UniqueNameOnDisk, oldVersionId);
                    byte[] newVersion = await _storageService.LoadVersionAsync(blobHead.UniqueNameOnDisk, newVersionId);

                    using (MemoryStream oldPbmx = new MemoryStream(oldVersion))
                    {
                        using (MemoryStream newPbmx = new MemoryStream(newVersion))
                        {
                            ExtractPbmxEntry(oldPbmx, "Obdenix.json", out byte[] oldJson);
                            ExtractPbmxEntry(newPbmx, "Obdenix.json", out byte[] newJson);

                            string strOldJson = Encoding.UTF8.GetString(oldJson);
                            string strNewJson = Encoding.UTF8.GetString(newJson);

                            // Both JSON payloads are deserialized and compared only when the
                            // designer versions match. Different versions may not share a
                            // comparable structure, so they are only flagged as a version update.
                            if (PbmxVersionIsEqual(oldPbmx, newPbmx))
                            {
                                ObdenixJson oldObdenixJson = JsonConvert.DeserializeObject<ObdenixJson>(strOldJson);
                                ObdenixJson newObdenixJson = JsonConvert.DeserializeObject<ObdenixJson>(strNewJson);

                                ObdenixJsonDifference diff = new ObdenixJsonDifference(oldObdenixJson, newObdenixJson);
                                diff.CalculateDifferences();

                                differences.Sections = diff.Differences.Select(entry => new DifferenceSection { Section = entry.Key, Differences = entry.Value }).ToList();
                                differences.IsAvailable = true;
                                differences.IsVersionUpdate = false;
                                differences.IsInitialVersion = false;

                                // Regroups the Screens section by screen. Each distinct name, in
                                // order of first appearance, gets a header entry with
                                // ChangeType.None followed by all of its entries. For example,
                                // entries A:x, B:y, A:z become A header, A:x, A:z, B header, B:y.
                                DifferenceSection screens = differences.Sections.FirstOrDefault(s => s.Section == "Screens");
                                if (screens != null)
                                {
                                    List<DifferenceInfo> newScreens = new List<DifferenceInfo>();

                                    foreach (string screen in screens.Differences.Select(d => d.Name).Distinct())
                                    {
                                        newScreens.Add(new DifferenceInfo { Name = screen, ChangeType = ChangeType.None });
                                        newScreens.AddRange(screens.Differences.Where(d => d.Name == screen));
                                    }

                                    screens.Differences = newScreens;
                                }
                            }
                            else
                            {
                                differences.IsVersionUpdate = true;
                            }
                        }
                    }
                }
                else if (oldBlob is null)
                {
                    // With no predecessor, only IsInitialVersion is set. If newBlob is also null,
                    // the result is serialized below but never stored.
                    differences.IsInitialVersion = true;
                }

                // The diff object is stored as serialized JSON text, and FileManagementVersion
                // later builds the version response from the blob row that carries it.
                serializedDifferences = JsonConvert.SerializeObject(differences);

                if (newBlob is not null)
                {
                    newBlob.Differences = serializedDifferences;

                    _obdenixDatabase.FileManagementBlobRepository.Update(newBlob);

                    await _obdenixDatabase.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Loads a version's stored bytes and returns its thumb.png entry. Passing null selects the
        /// active version. Types other than .pbmx and .pbax throw FileFormatException, and a
        /// missing entry throws FileNotFoundException from ExtractPbmxEntry.
        /// </summary>
        private async Task<byte[]> LoadPbmxThumnailAsync(FileManagementBlobHead blobHead, FileManagementBlob blob = null)
        {
            if (!HasThumbnail(blobHead))
            {
                throw new FileFormatException("Retrieving thumbnails is only possible for .pbmx- and .pbax-Files.");
            }

            if (blob == null)
            {
                blob = await _obdenixDatabase.FileManagementBlobRepository.GetByBlobHeadIdAsync(blobHead.FileManagementBlobHeadId);
            }

            string versionId = GetBlobVersionId(blob);
            byte[] bytes = await _storageService.LoadVersionAsync(blobHead.UniqueNameOnDisk, versionId);

            byte[] thumnail = Array.Empty<byte>();

            using (MemoryStream pbmxStream = new MemoryStream(bytes))
            {
                ExtractPbmxEntry(pbmxStream, "thumb.png", out thumnail);
            }

            return thumnail;
        }

        /// <summary>
        /// This key-based listing resolves the group from userGroupKey. The admin group sees the
        /// whole directory and other groups see only the entries they can access. Directory sizes
        /// are summed as in the session listing. Dates use a month-first pattern with AM/PM.
        /// </summary>
        public async Task<ResponseResult> ListFilesAsync(string userGroupKey, string path = "/")
        {
            try
            {
                int groupId = (await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey)).UserGroupId;
                UserGroup admin = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                if(!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                // admin?.UserGroupId compares against null when no admin group exists, so every
                // group then gets the filtered listing.
                var blobHeads = groupId == admin?.UserGroupId ? await _obdenixDatabase.FileManagementBlobHeadRepository.ListDirectoryAsync(path)
                                                              : await _obdenixDatabase.FileManagementBlobHeadRepository.ListAccessableBlobHeadsAsync(path, groupId);

                List<FileManagementFileResponse> files = new List<FileManagementFileResponse>();

                foreach (FileManagementBlobHead head in blobHeads)
                {
                    if (!head.IsDirectory)
                    {
                        files.Add(new FileManagementFileResponse(head, "M/d/yyyy h:mm:ss tt"));
                    }
                    else
                    {
                        long size = await _obdenixDatabase.FileManagementBlobHeadRepository.SumSizeAsync(new List<string>() { head.Path + head.Filename }, false);
                        FileManagementFileResponse fileResponse = new FileManagementFileResponse(head, "M/d/yyyy h:mm:ss tt");
                        fileResponse.size = (int)size;

                        files.Add(fileResponse);
                    }
                }

                FileManagementListResponse response = new FileManagementListResponse { files = files };

                return new ResponseResult<FileManagementListResponse>(data: response, statusCode: 200);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return new ResponseResult($"Error listing files in directory {path}", statusCode: 500);
            }
        }
        /// <summary>
        /// Returns the active content of the file at fullPath if the group has ReadOnlyAccess or
        /// better. An empty array means the file was not found, access was denied or an error
        /// occurred, and callers cannot tell these apart.
        /// </summary>
        public async Task<byte[]> DownloadFileByUserGroupKeyAsync(string userGroupKey, string fullPath)
        {
            try
            {
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                if(!fullPath.StartsWith("/"))
                {
                    fullPath = '/' + fullPath;
                }

                // Example: "/docs/a.txt" is split into path "/docs/" and filename "a.txt" for the
                // location lookup.
                FixPath(fullPath, "", out string path, out string filename);

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);
                if(blobHead == null || !(await HasAccess(blobHead.FileManagementBlobHeadId, userGroup.UserGroupId, FileManagementAccessEnum.ReadOnlyAccess)))
                {
                	return Array.Empty<byte>();
                }

                return await _storageService.LoadFileAsync(blobHead.UniqueNameOnDisk);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return Array.Empty<byte>();
            }
        }
        /// <summary>
        /// Returns the head's filename, or "unknown" when the lookup fails. A missing head makes
        /// Filename throw, and that exception is caught here.
        /// </summary>
        public async Task<string> GetFileNameByUserGroupKeyAsync(string userGroupKey, long headId)
        {
            try
            {
                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                return blobHead.Filename;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);

                return "unknown";
            }
        }
        /// <summary>
        /// The key-based counterpart of UploadFileAsync. The path is normalized, write rights are
        /// checked with HasAccess for the group, and a refusal gives 401. The upload passes the
        /// group key so that a new file gets group-based rights. Differences are calculated for the
        /// newest version afterwards.
        /// </summary>
        public async Task<ResponseResult> UploadFileByUserGroupKeyAsync(string groupKey, string path, string filename, string username, Stream fileStream)
        {

            try
            {
                int orgId = 0;
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(groupKey);
                int groupId = userGroup.UserGroupId;
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = "/";
                }
                if (!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                // CanWriteUploadTargetAsync checks the existing file when there is one, and
                // otherwise the parent directory.
                if (!await CanWriteUploadTargetAsync(path, filename, headId => HasAccess(headId, groupId, FileManagementAccessEnum.FullAccess)))
                {
                    return new ResponseResult("Unauthorized", statusCode: 401);
                }

                ResponseResult rspUpload;
                using (BinaryReader binReader = new BinaryReader(fileStream))
                {
                    byte[] bytes = binReader.ReadBytes((int)fileStream.Length);

                    // This checks the same space condition that UploadAsync checks again. Failing
                    // here returns before anything is written.
                    if (await ExceedsDiskspaceAsync(bytes.Length))
                    {
                        return new ResponseResult("Not enough diskspace available.", statusCode: 400);
                    }

                    rspUpload = await UploadAsync(path, filename, bytes, orgId, username, groupKey);
                }

                fileStream.Dispose();

                if (!rspUpload.HasErrors)
                {
                    FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);
                    if (head != null)
                    {
                        await CalculateDifferencesAsync(head.FileManagementBlobHeadId);
                    }
                }

                return rspUpload;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Unable to upload file.", statusCode: 500);
            }
        }
        /// <summary>
        /// Key-based thumbnail lookup by path and name. A missing file and a file without
        /// ReadOnlyAccess both throw FileNotFoundException, and every exception is rethrown after
        /// logging.
        /// </summary>
        public async Task<byte[]> GetPbmxThumbnailByUserGroupKeyAsync(string path, string name, string userGroupKey)
        {
            try
            {
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                if(!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, name);
                if (blobHead == null || !(await HasAccess(blobHead.FileManagementBlobHeadId, userGroup.UserGroupId, FileManagementAccessEnum.ReadOnlyAccess)))
                {
                    throw new FileNotFoundException("File not found.");
                }

                return await LoadPbmxThumnailAsync(blobHead);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Access is checked by id before the head is loaded. A denied or failed request yields an
        /// empty array.
        /// </summary>
        public async Task<byte[]> DownloadFileByUserGroupKeyAsync(string userGroupKey, long headId)
        {
            try
            {
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                if (!await HasAccess(headId, userGroup.UserGroupId, FileManagementAccessEnum.ReadOnlyAccess))
                {
                    return Array.Empty<byte>();
                }

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                return await _storageService.LoadFileAsync(blobHead.UniqueNameOnDisk);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Lists a directory for a group without summing directory sizes, so directories keep their
        /// stored Size. GetAdminUserGroup returning null makes the comparison throw, which results
        /// in the error response.
        /// </summary>
        public async Task<ResponseResult> ListAccessableFilesByUserGroupKeyAsync(string userGroupKey, string path)
        {
            try
            {
                int groupId = (await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey)).UserGroupId;
                UserGroup admin = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                if(!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                List<FileManagementBlobHead> blobHeads;

                if (groupId == admin.UserGroupId)
                {
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListDirectoryAsync(path);
                }
                else
                {
                    blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAccessableBlobHeadsAsync(path, groupId);
                }

                // Timestamps use the ISO-style pattern here, unlike the month-first pattern in the
                // other key-based listing.
                FileManagementListResponse response = new FileManagementListResponse
                {
                    files = blobHeads.Select(b => new FileManagementFileResponse(b, "yyyy-MM-ddTHH:mm:ssZ")).ToList()
                };

                return new ResponseResult<FileManagementListResponse>(data: response, statusCode: 200);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error reading files.");
            }
        }

        /// <summary>
        /// Returns a file with its versions for a group. A missing head gives 404 before the access
        /// check, and a head without ReadOnlyAccess gives 401.
        /// </summary>
        public async Task<ResponseResult> GetFileByUserGroupKeyAsync(string userGroupKey, long headId)
        {
            try
            {
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetBlobHeadWithVersionsAsync(headId);

                if (blobHead == null)
                {
                    return new ResponseResult("File not found.", statusCode: 404);
                }

                if (!(await HasAccess(headId, userGroup.UserGroupId, FileManagementAccessEnum.ReadOnlyAccess)))
                {
                    return new ResponseResult("Unauthorized", statusCode: 401);
                }

                FileManagementFileWithVersionsResponse response = new(blobHead);

                return new ResponseResult<FileManagementFileWithVersionsResponse>(data: response);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error reading file.");
            }
        }

        /// <summary>
        /// Deletes a single file on behalf of a group, in this order: 404 for a missing head, 403
        /// for a directory, 401 without FullAccess, and 400 when a web runtime uses the file.
        /// </summary>
        public async Task<ResponseResult> DeleteFileByUserGroupKeyAsync(string userGroupKey, long headId)
        {
            try
            {
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                FileManagementBlobHead blobhead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                if (blobhead == null)
                {
                    return new ResponseResult("File not found.", statusCode: 404);
                }

                if (blobhead.IsDirectory)
                {
                    return new ResponseResult("Deleting a directory is not allowed.", statusCode: 403);
                }

                if (!(await HasAccess(headId, userGroup.UserGroupId, FileManagementAccessEnum.FullAccess)))
                {
                    return new ResponseResult("Unauthorized", statusCode: 401);
                }

                List<string> webRuntimeNames = await GetWebRuntimesUsingFilesAsync(new List<long> { headId });
                if (webRuntimeNames.Count > 0)
                {
                    return new ResponseResult(BuildWebRuntimeInUseError(webRuntimeNames), statusCode: 400);
                }

                if (blobhead.IsDirectory)
                {
                    List<FileManagementBlobHead> children = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(blobhead.Path + blobhead.Filename);

                    List<string> filesToRemoveFromDisk = children.Where(child => !child.IsDirectory).Select(child => child.UniqueNameOnDisk).ToList();
                    
                    await _obdenixDatabase.FileManagementBlobHeadRepository.RemoveByLocationAsync(blobhead.Path, blobhead.Filename);

                    await _storageService.DeleteFilesAsync(filesToRemoveFromDisk);
                }
                else
                {
                    // Storage content is deleted before the record is removed and saved. If
                    // storage throws, the record stays and the error result is returned.
                    await _storageService.DeleteFileAsync(blobhead.UniqueNameOnDisk);
                    await _obdenixDatabase.FileManagementBlobHeadRepository.RemoveByLocationAsync(blobhead.Path, blobhead.Filename);
                }

                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult(statusCode: null);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult("Error deleting file.");
            }
        }

        /// <summary>
        /// Creates a new file only. The parent directory must exist (404) and allow the group
        /// FullAccess (401) unless the target is the root, and an existing file at the location
        /// gives 409. Exceptions are swallowed without logging and become a generic error.
        /// </summary>
        public async Task<ResponseResult> CreateFileByUserGroupKeyAsync(string userGroupKey, string path, string filename, string username, Stream fileStream)
        {
            try
            {
                int orgId = 0;

                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                if (!path.StartsWith('/'))
                {
                    path = '/' + path;
                }
                if (!path.EndsWith('/'))
                {
                    path = path + '/';
                }

                if (path != "/")
                {
                    // Example: "/a/b/" becomes pathTemp "/a/b". On Windows, GetDirectoryName
                    // returns "\a", and after the replace and the added "/" this gives dirPath
                    // "/a/" and dirName "b". The lookup therefore checks the directory "b" in
                    // "/a/".
                    string pathTemp = path.Remove(path.LastIndexOf("/"));
                    string dirPath = Path.GetDirectoryName(pathTemp).Replace('\\', '/');
                    string dirName = Path.GetFileName(pathTemp);

                    if (!dirPath.EndsWith('/'))
                    {
                        dirPath = dirPath + '/';
                    }

                    FileManagementBlobHead head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(dirPath, dirName);

                    if (head == null)
                    {
                        return new ResponseResult("Destination directory does not exist", statusCode: 404);
                    }

                    if (!await HasAccess(head.FileManagementBlobHeadId, userGroup.UserGroupId, FileManagementAccessEnum.FullAccess))
                    {
                        return new ResponseResult("Unauthorized", statusCode: 401);
                    }
                }

                FileManagementBlobHead blob = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);

                if (blob != null)
                {
                    return new ResponseResult("File already exists", statusCode: 409);
                }

                using (BinaryReader binReader = new BinaryReader(fileStream))
                {
                    byte[] bytes = binReader.ReadBytes((int)fileStream.Length);

                    // Because the location was checked to be empty, UploadAsync takes its new-file
                    // branch here, with group-based rights from userGroupKey.
                    return await UploadAsync(path, filename, bytes, orgId, username, userGroupKey);
                }
            }
            catch (Exception)
            {
                return new ResponseResult("Error uploading file.");
            }
        }
        /// <summary>
        /// Adds new content to an existing file identified by headId. It needs FullAccess for the
        /// group and a filename equal to the stored one, otherwise it returns 400. The upload uses
        /// the head's own path and name, so UploadAsync either reactivates a version with matching
        /// bytes or adds a new version.
        /// </summary>
        public async Task<ResponseResult> UpdateFileByUserGroupKeyAsync(string userGroupKey, string username, string filename, long headId, Stream fileStream)
        {
            try
            {
                int orgId = 0;

                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                FileManagementBlobHead blobHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                if (blobHead == null)
                {
                    return new ResponseResult("File not found.", statusCode: 404);
                }

                if (!(await HasAccess(headId, userGroup.UserGroupId, FileManagementAccessEnum.FullAccess)))
                {
                    return new ResponseResult("Unauthorized", statusCode: 401);
                }

                if (filename != blobHead.Filename)
                {
                    return new ResponseResult("File mismatch", statusCode: 400);
                }

                using (BinaryReader binReader = new(fileStream))
                {
                    byte[] bytes = binReader.ReadBytes((int)fileStream.Length);

                    return await UploadAsync(blobHead.Path, blobHead.Filename, bytes, orgId, username, userGroupKey);
                }
            }
            catch (Exception)
            {
                return new ResponseResult("Error uploading file.");
            }
        }

        /// <summary>
        /// The admin group is always granted access. Other groups need a rights record on the head
        /// whose value is at least the requested level. Enum values are compared numerically, so a
        /// right grants every level with a lower or equal value.
        /// </summary>
        private async Task<bool> HasAccess(long headId, int groupId, FileManagementAccessEnum access)
        {
            var admin = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
            if (groupId == admin.UserGroupId)
            {
                return true;
            }

            FileManagementUserGroupAccessRight userGroupAccess = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetByBlobHeadIdAsync(headId, groupId);

            return userGroupAccess != null && userGroupAccess.AccessRights >= access;
        }

        /// <summary>
        /// Decides whether an upload may write at path and filename. An existing file is judged by
        /// the caller's write check on that file. A root-level new file is allowed. A new file
        /// elsewhere is judged on its parent directory record, and it passes when no such record
        /// exists.
        /// </summary>
        private async Task<bool> CanWriteUploadTargetAsync(string path, string filename, Func<long, Task<bool>> hasWriteAccess)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                path = "/";
            }

            if (!path.StartsWith('/'))
            {
                path = '/' + path;
            }

            if (!path.EndsWith('/'))
            {
                path = path + '/';
            }

            FileManagementBlobHead existingHead = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(path, filename);
            if (existingHead != null)
            {
                return await hasWriteAccess(existingHead.FileManagementBlobHeadId);
            }

            if (path == "/")
            {
                return true;
            }

            // Example: "/a/b/" loses its trailing "/" to become "/a/b", parentName is "b" and
            // parentPath is "/a/". The write check therefore applies to directory "b" inside
            // "/a/".
            var parentPath = path.Remove(path.Length - 1);
            var parentName = parentPath.Substring(parentPath.LastIndexOf('/') + 1);
            parentPath = parentPath.Substring(0, parentPath.LastIndexOf('/') + 1);

            FileManagementBlobHead parentDir = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByLocationAsync(parentPath, parentName);
            // A missing parent does not block the upload here. UploadAsync's ValidatePath later
            // rejects paths whose parent directory record does not exist.
            return parentDir == null || await hasWriteAccess(parentDir.FileManagementBlobHeadId);
        }

        /// <summary>
        /// Clones a file head to dstPath along with every version row. Timestamps, active flags,
        /// sizes, users and content hashes are copied, so the new versions map to the same
        /// hash-based storage version ids.
        /// </summary>
        private FileManagementBlobHead CopyFile(FileManagementBlobHead srcFile, string dstPath)
        {
            FileManagementBlobHead dst = CopyBlobHead(srcFile, dstPath);

            foreach (FileManagementBlob srcBlob in srcFile.Versions)
            {
                FileManagementBlob dstBlob = new FileManagementBlob
                {
                    Version = srcBlob.Version,
                    IsActive = srcBlob.IsActive,
                    Size = srcBlob.Size,
                    User = srcBlob.User,
                    ContentHash = srcBlob.ContentHash
                };

                dst.Versions.Add(dstBlob);
            }

            return dst;
        }

        /// <summary>
        /// Returns the directory copy first, then a copy of each child, with child paths rebased
        /// from the source directory's parent onto dstPath. Child directories are copied without
        /// versions, and child files are copied with them.
        /// </summary>
        private List<FileManagementBlobHead> CopyDirectory(FileManagementBlobHead srcDir, List<FileManagementBlobHead> children, string dstPath)
        {
            List<FileManagementBlobHead> dstDirs = new List<FileManagementBlobHead>();

            FileManagementBlobHead dst = CopyBlobHead(srcDir, dstPath);
            dstDirs.Add(dst);

            foreach (FileManagementBlobHead srcchild in children)
            {
                // Example: source directory "b" at "/a/" with dstPath "/c/". A child at "/a/b/x/"
                // keeps "b/x/" after the first three characters and lands at "/c/b/x/".
                string filename = dstPath + srcchild.Path.Substring(srcDir.Path.Length);

                if (srcchild.IsDirectory)
                {
                    dstDirs.Add(CopyBlobHead(srcchild, filename));
                }
                else
                {
                    dstDirs.Add(CopyFile(srcchild, filename));
                }
            }

            return dstDirs;
        }

        /// <summary>
        /// Creates and registers a head at dstPath that copies the source's metadata, including
        /// UniqueNameOnDisk. CopyFilesAsync then passes each file head to the storage service's
        /// CopyFileAsync. The head starts with an empty Versions list for CopyFile to fill.
        /// </summary>
        private FileManagementBlobHead CopyBlobHead(FileManagementBlobHead srcBlobHead, string dstPath)
        {
            FileManagementBlobHead dstHead = new FileManagementBlobHead
            {
                Path = dstPath,
                Filename = srcBlobHead.Filename,
                FileType = srcBlobHead.FileType,
                IsDirectory = srcBlobHead.IsDirectory,
                Size = srcBlobHead.Size,
                CreatedTime = srcBlobHead.CreatedTime,
                LastModifiedTime = srcBlobHead.LastModifiedTime,
                UniqueNameOnDisk = srcBlobHead.UniqueNameOnDisk,
                Versions = new List<FileManagementBlob>()
            };

            // The head is added to the repository as soon as it is created. CopyFilesAsync also
            // passes the same instances to AddRange before its save.
            _obdenixDatabase.FileManagementBlobHeadRepository.Add(dstHead);

            return dstHead;
        }

        /// <summary>
        /// Adds every accessible file below a directory to the archive, with entry names relative
        /// to the directory's parent so that they start with the directory name. Subdirectories
        /// only shape the entry names, so empty directories produce no entry.
        /// </summary>
        private async Task AddDirectoryToArchiveAsync(ZipArchive archive, string path, string name)
        {
            List<FileManagementBlobHead> blobHeads;

            if (await UserIsAdminAsync())
            {
                blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllSubdirectoriesAsync(path + name);
            }
            else
            {
                int groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
                // Non-admin listings use the path plus name plus "/" as the prefix and the session
                // user's group. Admins get the listing without the trailing "/".
                blobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.ListAllAccessableSubdirectoriesAsync(path + name + "/", groupId);
            }

            foreach (FileManagementBlobHead blobHead in blobHeads)
            {
                if (!blobHead.IsDirectory)
                {
                    // Example: with path "/docs/" and directory "reports", a file "a.txt" at
                    // "/docs/reports/q1/" becomes the entry "reports/q1/a.txt".
                    string filename = blobHead.Path.Substring(path.Length) + blobHead.Filename;

                    await AddFileToArchive(archive, blobHead, filename);
                }
            }
        }

        /// <summary>
        /// Adds one entry with optimal compression and fills it with the head's current content
        /// from storage. The entry name is given by the caller, so nested names create folders
        /// inside the zip.
        /// </summary>
        public async Task AddFileToArchive(ZipArchive archive, FileManagementBlobHead blobHead, string filename)
        {
            ZipArchiveEntry entry = archive.CreateEntry(filename, CompressionLevel.Optimal);
            byte[] bytes = await _storageService.LoadFileAsync(blobHead.UniqueNameOnDisk);

            using (Stream s = entry.Open())
            {
                using (MemoryStream ms = new(bytes))
                {
                    ms.CopyTo(s);
                }
            }
        }

        /// <summary>
        /// Admin status is read per call from the user repository for the session user, so listing,
        /// search and archive expansion bypass group filtering for admins.
        /// </summary>
        private Task<bool> UserIsAdminAsync()
        {
            return _obdenixDatabase.Users.IsAdmin(_session.UserID);
        }
    }
}
