/*
 * Runs the Package Explorer's resource commands: adding resources from local files, network
 * shares, URLs, the hub, Dropbox, Google Drive and Microsoft Graph, reusing a stored cloud
 * connection, viewing or editing a resource, deleting it, and managing resource folders. Most add
 * handlers follow one path: a chain of modal dialogs collects the source, IsResourceFileValid or a
 * duplicate check tests it against the target tree node or the package, and a ViewModel Add method
 * stores the result. The edit handlers change the resource in place, then copy its new name onto
 * the tree leaf and call SetDesignerScreen with the current screen index. Shared state is
 * ViewModel.Package.Resources, the tree items carried by the event arguments, and the CloudSession
 * singleton holding cloud tokens.
 */
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// Adds one or more local files to the folder node in e.Item; the handler runs inside an
        /// async delegate so the add call can be awaited.
        /// </summary>
        private void OnAddResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.Dispatcher.TryRun(async delegate
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue("_General_AddLocalResource"),
                    AddExtension = true,
                    RestoreDirectory = true,
                    Multiselect = true
                };
                // A null dialog result, meaning the dialog was closed without confirming, counts
                // as false through GetValueOrDefault.
                if (openFileDialog.ShowDialog(this).GetValueOrDefault())
                {
                    // The dialog returned true, so at least one file was selected; the folder of
                    // the first file is saved as the starting folder for the next file dialog.
                    SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(openFileDialog.FileNames.FirstOrDefault()));
                    // Only IOException is caught and shown to the user; any other exception leaves
                    // this block.
                    try
                    {
                        TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                        string resourcePath = treeViewNodeItem.GetResourcePath();
                        // Files for which IsResourceFileValid returns false are dropped, and the
                        // list passed on can be empty when every file is rejected.
                        List<string> resourceFilesList = (from fileName in openFileDialog.FileNames
                            where IsResourceFileValid(resourcePath, fileName)
                            select fileName).ToList();
                        await AddOrUpdateResourcesAsync(resourcePath, resourceFilesList, treeViewNodeItem);
                    }
                    catch (IOException ex)
                    {
                        MessageBoxHelper.ShowError(this, ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Adds a file that is read directly from a network share to the folder node in e.Item.
        /// </summary>
        private void OnAddNetworkShareFileDirectResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                NetworkResourceFileDirectDialog networkResourceFileDirectDialog = new NetworkResourceFileDirectDialog
                {
                    Owner = Current
                };
                if (networkResourceFileDirectDialog.ShowDialog().GetValueOrDefault())
                {
                    TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                    // If the entered path holds script code, it is evaluated first, so validation
                    // sees the final path; the resource passed to the view model still carries the
                    // unevaluated FilePath.
                    string resourcePath = (ScriptHelper.ContainsCode(networkResourceFileDirectDialog.Resource.FilePath) ? ScriptHelper.EvalText(networkResourceFileDirectDialog.Resource.FilePath) : networkResourceFileDirectDialog.Resource.FilePath);
                    // Validation here uses the node's Data, whereas the local-file handler uses
                    // GetResourcePath.
                    if (IsResourceFileValid(treeViewNodeItem.Data, resourcePath))
                    {
                        ViewModel.AddNetworkShareFileDirectResource(networkResourceFileDirectDialog.Resource, treeViewNodeItem);
                    }
                }
            });
        }

        /// <summary>
        /// Adds a resource fetched from a URL to the folder node in e.Item, provided the same full
        /// URL isn't already present there.
        /// </summary>
        private void OnAddUrlResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                UrlResourceFileDialog urlResourceFileDialog = new UrlResourceFileDialog
                {
                    Owner = Current
                };
                if (urlResourceFileDialog.ShowDialog().GetValueOrDefault())
                {
                    TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                    string resourcePath = treeViewNodeItem.GetResourcePath();
                    // If the dialog's connection is missing or of another type, an empty
                    // connection info is used, so reading Host below doesn't dereference null.
                    UrlResourceConnectionInfo urlResourceConnectionInfo = urlResourceFileDialog.InnerConnection as UrlResourceConnectionInfo ?? new UrlResourceConnectionInfo();
                    // The URL checked is Host and UrlPath joined with no separator, so a host
                    // ending in a slash and a path starting with one give a double slash.
                    if (!IsResourceUrlExisting(resourcePath, urlResourceConnectionInfo.Host + urlResourceFileDialog.Resource.UrlPath))
                    {
                        ViewModel.AddResource(urlResourceFileDialog.Resource, treeViewNodeItem);
                    }
                }
            });
        }

        /// <summary>
        /// Adds a hub resource after checking that a hub URL is set and that the hub version is
        /// newer than 1.21.3. Any exception in the block, including from the version query or the
        /// dialogs, is reported as the hub being unreachable.
        /// </summary>
        private void OnAddHubResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                try
                {
                    // Without a hub URL nothing else runs; the version string is formatted into
                    // the error text.
                    if (ViewModel.Package.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("_General_NoHubConnectionSet"), "1.22.0.0"));
                        return;
                    }
                    // Only when the stored version is exactly 1.0.0 is the hub queried, and the
                    // answer is written back to the package so later calls skip the query.
                    if (ViewModel.Package.ObdenixHubInfo.Version == new ProductVersion(1, 0, 0))
                    {
                        // Result waits synchronously for the async version query, and a failure
                        // surfaces as an exception caught by the catch below.
                        ViewModel.Package.ObdenixHubInfo.Version = new ProductVersion(ObdenixHUBHelper.GetHubVersionAsync(ViewModel.Package.ObdenixHubInfo.HubUrl, ViewModel.Package.ObdenixHubInfo.UserGroupKey, CancellationToken.None).Result);
                    }
                    // The comparison is strict, so a stored version equal to 1.21.3 takes the else
                    // branch and shows the version error.
                    if (ViewModel.Package.ObdenixHubInfo.Version.GreaterThan(new ProductVersion(1, 21, 3)))
                    {
                        ObdenixHubResourceDialog dialog = new ObdenixHubResourceDialog
                        {
                            Owner = this
                        };
                        if (dialog.ShowDialog().GetValueOrDefault())
                        {
                            TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                            string resourcePath = treeViewNodeItem.GetResourcePath();
                            // The duplicate test spans every hub resource in the package, not only
                            // the target folder, and compares FullPath exactly.
                            if (ViewModel.Package.Resources.Any((ResourceInfo r) => r is HubResourceInfo hubResourceInfo && hubResourceInfo.FullPath == dialog.Resource.FullPath))
                            {
                                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_HubResourceAlreadyAdded"));
                            }
                            else
                            {
                                ViewModel.AddHubResource(dialog.Resource, treeViewNodeItem);
                            }
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("_General_ObdenixHubVersion"), "1.22.0.0"));
                    }
                }
                catch
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
                }
            });
        }

        /// <summary>
        /// Adds a Dropbox file, asking the user to authorise first when the shared session has no
        /// Dropbox token yet.
        /// </summary>
        private void OnAddDropboxResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                string text = CloudSession.Instance.DropboxToken;
                // The authorisation dialog opens only when the token is empty; if the user
                // confirms, the token is read again from the session singleton.
                if (text.IsNullOrEmpty() && new OAuthAuthorisationDialog(AuthorisationDialogType.Dropbox)
                {
                    Owner = this
                }.ShowDialog().GetValueOrDefault())
                {
                    text = CloudSession.Instance.DropboxToken;
                }
                // If the token is still empty, because authorisation was cancelled or produced no
                // token, the handler ends without showing the file picker.
                if (!text.IsNullOrEmpty())
                {
                    SelectFileDialog selectFileDialog = new SelectFileDialog(text, FileSourceType.Dropbox)
                    {
                        Owner = this
                    };
                    if (selectFileDialog.ShowDialog().GetValueOrDefault())
                    {
                        TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                        // The name checked is the display name picked in the file dialog, not a
                        // path.
                        if (IsResourceFileValid(treeViewNodeItem.Data, selectFileDialog.DisplayName))
                        {
                            // The factory result is cast to the Dropbox type; the token from the
                            // session is then placed on it before the edit dialog receives it.
                            DropboxResourceConnectionInfo dropboxResourceConnectionInfo = (DropboxResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.Dropbox);
                            dropboxResourceConnectionInfo.Token = text;
                            EditCloudResourceDialog editCloudResourceDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, dropboxResourceConnectionInfo)
                            {
                                Owner = this
                            };
                            // Comparing with true treats a null result the same as cancel, like
                            // GetValueOrDefault in the other handlers.
                            if (editCloudResourceDialog.ShowDialog() == true)
                            {
                                ViewModel.AddCloudResource(editCloudResourceDialog.Resource, treeViewNodeItem);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds a Google Drive file through a combined sign-in and picker dialog, then an edit
        /// dialog, storing the result as a cloud resource.
        /// </summary>
        private void OnAddGoogleDriveResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(async delegate
            {
                _ = CloudSession.Instance.GoogleDriveToken;
                GoogleDriveAuthAndPickerDialog googleDriveAuthAndPickerDialog = new GoogleDriveAuthAndPickerDialog
                {
                    Owner = this
                };
                // Both a true result and IsCancel being false are required, so a dialog that
                // returns true but records a cancel adds nothing.
                if (googleDriveAuthAndPickerDialog.ShowDialog().GetValueOrDefault() && !googleDriveAuthAndPickerDialog.IsCancel)
                {
                    GoogleDriveConnectionInfo googleDriveConnectionInfo = googleDriveAuthAndPickerDialog.InnerConnection as GoogleDriveConnectionInfo;
                    TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                    if (IsResourceFileValid(treeViewNodeItem.Data, googleDriveAuthAndPickerDialog.DisplayName))
                    {
                        // The picker's file id, display name, connection and MIME type all go to
                        // the edit dialog, which builds the resource stored below.
                        EditGoogleDriveResourceDialog editGoogleDriveResourceDialog = new EditGoogleDriveResourceDialog(googleDriveAuthAndPickerDialog.FileIdentifier, googleDriveAuthAndPickerDialog.DisplayName, googleDriveConnectionInfo, googleDriveAuthAndPickerDialog.MimeType)
                        {
                            Owner = this
                        };
                        if (editGoogleDriveResourceDialog.ShowDialog() == true)
                        {
                            ViewModel.AddCloudResource(editGoogleDriveResourceDialog.Resource, treeViewNodeItem);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds a OneDrive or SharePoint item through three dialogs: connection, item picker and
        /// edit. It runs directly rather than through the dispatcher wrappers the other handlers
        /// use.
        /// </summary>
        private void OnAddOffice365ResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            MicrosoftGraphResourceConnectionDialog microsoftGraphResourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog
            {
                Owner = this
            };
            // Cancelling the connection dialog ends the handler before the picker is built.
            if (!microsoftGraphResourceConnectionDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo = microsoftGraphResourceConnectionDialog.InnerConnection as MicrosoftGraphConnectionInfo;
            // The connection's DatasourceType goes to the picker and to the edit dialog, so both
            // work against the same kind of source.
            SelectMicrosoftGraphResourceDialog selectMicrosoftGraphResourceDialog = new SelectMicrosoftGraphResourceDialog(microsoftGraphConnectionInfo, microsoftGraphConnectionInfo.DatasourceType)
            {
                Owner = this
            };
            if (!selectMicrosoftGraphResourceDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
            if (IsResourceFileValid(treeViewNodeItem.Data, selectMicrosoftGraphResourceDialog.DisplayName))
            {
                EditMicrosoftGraphResourceDialog editMicrosoftGraphResourceDialog = new EditMicrosoftGraphResourceDialog(selectMicrosoftGraphResourceDialog.FileIdentifier, selectMicrosoftGraphResourceDialog.DisplayName, microsoftGraphConnectionInfo, microsoftGraphConnectionInfo.DatasourceType)
                {
                    Owner = this
                };
                if (editMicrosoftGraphResourceDialog.ShowDialog() == true)
                {
                    ViewModel.AddCloudResource(editMicrosoftGraphResourceDialog.Resource, treeViewNodeItem);
                }
            }
        }

        /// <summary>
        /// Adds another file through a connection that an existing resource already uses. args.Item
        /// must be a Tuple pairing the target node with the connection, and it is tested in this
        /// order: CloudResourceConnectionInfo, MicrosoftGraphConnectionInfo,
        /// GoogleDriveConnectionInfo.
        /// </summary>
        private void OnReuseCloudResourceConnectionCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs args)
        {
            // Tuple is not covariant, so the match succeeds only when the tuple was built with
            // exactly these type arguments; a tuple typed with a derived connection class falls
            // through every test and the handler returns silently.
            Tuple<TreeViewNodeItem, CloudResourceConnectionInfo> cloudTuple = args?.Item as Tuple<TreeViewNodeItem, CloudResourceConnectionInfo>;
            TreeViewNodeItem treeViewNodeItem;
            CloudResourceConnectionInfo cloudConnection;
            if (cloudTuple == null)
            {
                Tuple<TreeViewNodeItem, MicrosoftGraphConnectionInfo> graphTuple = args?.Item as Tuple<TreeViewNodeItem, MicrosoftGraphConnectionInfo>;
                if (graphTuple != null)
                {
                    TreeViewNodeItem graphNode = graphTuple.Item1;
                    MicrosoftGraphConnectionInfo graphConnection = graphTuple.Item2;
                    // A tuple holding a null node or null connection ends the handler with nothing
                    // shown.
                    if (graphConnection == null || graphNode == null)
                    {
                        return;
                    }
                    // The connection dialog opens pre-filled with the stored Graph connection, and
                    // the picker uses whatever connection that dialog returns.
                    MicrosoftGraphResourceConnectionDialog microsoftGraphResourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog(graphConnection)
                    {
                        Owner = this
                    };
                    if (microsoftGraphResourceConnectionDialog.ShowDialog().GetValueOrDefault())
                    {
                        MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo = microsoftGraphResourceConnectionDialog.InnerConnection as MicrosoftGraphConnectionInfo;
                        SelectMicrosoftGraphResourceDialog selectMicrosoftGraphResourceDialog = new SelectMicrosoftGraphResourceDialog(microsoftGraphConnectionInfo, microsoftGraphConnectionInfo.DatasourceType)
                        {
                            Owner = this
                        };
                        if (!selectMicrosoftGraphResourceDialog.ShowDialog().GetValueOrDefault())
                        {
                            return;
                        }
                        if (IsResourceFileValid(graphNode.Data, selectMicrosoftGraphResourceDialog.DisplayName))
                        {
                            EditMicrosoftGraphResourceDialog editMicrosoftGraphResourceDialog = new EditMicrosoftGraphResourceDialog(selectMicrosoftGraphResourceDialog.FileIdentifier, selectMicrosoftGraphResourceDialog.DisplayName, microsoftGraphConnectionInfo, microsoftGraphConnectionInfo.DatasourceType)
                            {
                                Owner = this
                            };
                            if (editMicrosoftGraphResourceDialog.ShowDialog() == true)
                            {
                                ViewModel.AddCloudResource(editMicrosoftGraphResourceDialog.Resource, graphNode);
                            }
                        }
                    }
                    // Every outcome of the Graph branch returns here, so the Google and generic
                    // cloud paths below never run for a Graph tuple.
                    return;
                }
                Tuple<TreeViewNodeItem, GoogleDriveConnectionInfo> googleTuple = args?.Item as Tuple<TreeViewNodeItem, GoogleDriveConnectionInfo>;
                // If the item is neither a cloud, Graph nor Google tuple, including when args is
                // null, nothing happens.
                if (googleTuple == null)
                {
                    return;
                }
                treeViewNodeItem = googleTuple.Item1;
                GoogleDriveConnectionInfo googleConnection = googleTuple.Item2;
                if (googleConnection == null || treeViewNodeItem == null)
                {
                    return;
                }
                // The sign-in and picker dialog is seeded with the stored Google connection rather
                // than starting a new sign-in.
                GoogleDriveAuthAndPickerDialog googleDriveAuthAndPickerDialog = new GoogleDriveAuthAndPickerDialog(googleConnection)
                {
                    Owner = this
                };
                if (!googleDriveAuthAndPickerDialog.ShowDialog().GetValueOrDefault() || googleDriveAuthAndPickerDialog.IsCancel)
                {
                    return;
                }
                GoogleDriveConnectionInfo googleDriveConnectionInfo = googleDriveAuthAndPickerDialog.InnerConnection as GoogleDriveConnectionInfo;
                if (!IsResourceFileValid(treeViewNodeItem.Data, googleDriveAuthAndPickerDialog.DisplayName))
                {
                    return;
                }
                EditGoogleDriveResourceDialog editGoogleDriveResourceDialog = new EditGoogleDriveResourceDialog(googleDriveAuthAndPickerDialog.FileIdentifier, googleDriveAuthAndPickerDialog.DisplayName, googleDriveConnectionInfo, googleDriveAuthAndPickerDialog.MimeType)
                {
                    Owner = this
                };
                if (editGoogleDriveResourceDialog.ShowDialog() == true)
                {
                    ViewModel.AddCloudResource(editGoogleDriveResourceDialog.Resource, treeViewNodeItem);
                }
                return;
            }
            // Generic cloud connections, such as Dropbox, skip any sign-in step and go straight to
            // the file picker with the stored token.
            treeViewNodeItem = cloudTuple.Item1;
            cloudConnection = cloudTuple.Item2;
            if (cloudConnection == null || treeViewNodeItem == null)
            {
                return;
            }
            SelectFileDialog selectFileDialog = new SelectFileDialog(cloudConnection.Token, cloudConnection.CloudSourceType, 90)
            {
                Owner = this
            };
            // Because of short-circuit evaluation, the name is validated only after the picker
            // returns true.
            if (selectFileDialog.ShowDialog().GetValueOrDefault() && IsResourceFileValid(treeViewNodeItem.Data, selectFileDialog.DisplayName))
            {
                // The stored connection object itself is passed to the edit dialog instead of a
                // freshly created one.
                EditCloudResourceDialog editCloudResourceDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, cloudConnection)
                {
                    Owner = this
                };
                if (editCloudResourceDialog.ShowDialog() == true)
                {
                    ViewModel.AddCloudResource(editCloudResourceDialog.Resource, treeViewNodeItem);
                }
            }
        }

        /// <summary>
        /// Opens the editor that matches the selected resource's type and, when the user confirms,
        /// updates the leaf label and re-applies the current designer screen. The resource is found
        /// from e.Data by id, path or source value.
        /// </summary>
        private void OnViewResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                TreeViewLeafItem leafItem = e.Item as TreeViewLeafItem;
                PackageInfo package = ViewModel.Package;
                ResourceInfo byIdOrPathOrSourceValue = package.Resources.GetByIdOrPathOrSourceValue(e.Data);
                // The type tests run in order, so any type that derives from CloudResourceInfo or
                // FileResourceInfo has to be tested before those base branches or it would be
                // handled as its base type.
                if (byIdOrPathOrSourceValue is UrlResourceInfo urlResource)
                {
                    if (new UrlResourceFileDialog(urlResource)
                    {
                        Owner = this
                    }.ShowDialog().GetValueOrDefault())
                    {
                        // The label is refreshed from the edited resource's VisibleName, and
                        // SetDesignerScreen is called with the index already in use so the screen
                        // is set up again with the changed resource.
                        leafItem.Name = urlResource.VisibleName;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else if (byIdOrPathOrSourceValue is NetworkShareFileDirectResourceInfo networkResource)
                {
                    if (new NetworkResourceFileDirectDialog(networkResource)
                    {
                        Owner = this
                    }.ShowDialog().GetValueOrDefault())
                    {
                        leafItem.Name = networkResource.VisibleName;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else if (byIdOrPathOrSourceValue is MicrosoftGraphResourceInfo graphResource)
                {
                    if (new EditMicrosoftGraphResourceDialog(graphResource)
                    {
                        Owner = this
                    }.ShowDialog().GetValueOrDefault())
                    {
                        leafItem.Name = graphResource.VisibleName;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else if (byIdOrPathOrSourceValue is GoogleDriveResource2Info googleResource)
                {
                    if (new EditGoogleDriveResourceDialog(googleResource)
                    {
                        Owner = this
                    }.ShowDialog().GetValueOrDefault())
                    {
                        leafItem.Name = googleResource.VisibleName;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else if (byIdOrPathOrSourceValue is HubResourceInfo hubResource)
                {
                    // The hub picker opens empty rather than pre-filled with the current resource.
                    ObdenixHubResourceDialog dialog = new ObdenixHubResourceDialog
                    {
                        Owner = this
                    };
                    if (dialog.ShowDialog().GetValueOrDefault())
                    {
                        // The duplicate test also covers the resource being edited, so choosing
                        // its current FullPath shows the error and leaves it unchanged.
                        if (ViewModel.Package.Resources.Any((ResourceInfo r) => r is HubResourceInfo hubResourceInfo && hubResourceInfo.FullPath == dialog.Resource.FullPath))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_HubResourceAlreadyAdded"));
                            return;
                        }
                        // Only FullPath is copied onto the existing resource; the leaf label takes
                        // the picked resource's Name, not a VisibleName.
                        leafItem.Name = dialog.Resource.Name;
                        hubResource.FullPath = dialog.Resource.FullPath;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else if (byIdOrPathOrSourceValue is CloudResourceInfo original)
                {
                    // Cloud resources whose type name is OneDrive or SharePoint are converted into
                    // a Graph resource before editing; every other cloud type is edited as it is.
                    switch (byIdOrPathOrSourceValue.ResourceTypeName)
                    {
                        case "OneDriveResourceInfo":
                        case "SharePointResourceInfo":
                            {
                                // For example, "OneDriveResourceInfo" maps to MicrosoftOneDrive
                                // and "SharePointResourceInfo" maps to MicrosoftSharepointLibrary.
                                MicrosoftGraphDatasourceType datasourceType = ((byIdOrPathOrSourceValue.ResourceTypeName == "OneDriveResourceInfo") ? MicrosoftGraphDatasourceType.MicrosoftOneDrive : MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary);
                                MicrosoftGraphResourceInfo microsoftGraphResourceInfo = new MicrosoftGraphResourceInfo(original)
                                {
                                    DatasourceType = datasourceType
                                };
                                // The converted resource replaces the original at the same index
                                // through Collection's indexer before the dialog opens, so the
                                // replacement stays even if the edit is cancelled.
                                int index = package.Resources.IndexOf(original);
                                // If IndexOf finds no match it returns -1, the package is left
                                // untouched, and the dialog edits an object the package doesn't
                                // hold.
                                if (index != -1)
                                {
                                    ((Collection<ResourceInfo>)package.Resources)[index] = microsoftGraphResourceInfo;
                                }
                                if (new EditMicrosoftGraphResourceDialog(microsoftGraphResourceInfo)
                                {
                                    Owner = this
                                }.ShowDialog().GetValueOrDefault())
                                {
                                    leafItem.Name = microsoftGraphResourceInfo.VisibleName;
                                    SetDesignerScreen(ViewModel.CurrentScreenIndex);
                                }
                                break;
                            }
                        default:
                            if (new EditCloudResourceDialog(original)
                            {
                                Owner = this
                            }.ShowDialog().GetValueOrDefault())
                            {
                                leafItem.Name = original.VisibleName;
                                SetDesignerScreen(ViewModel.CurrentScreenIndex);
                            }
                            break;
                    }
                }
                else if (byIdOrPathOrSourceValue is FileResourceInfo fileResource)
                {
                    // The local-file dialog also receives the leaf item itself, not just the
                    // resource.
                    if (new LocalResourceFileDialog(fileResource, leafItem)
                    {
                        Owner = this
                    }.ShowDialog().GetValueOrDefault())
                    {
                        leafItem.Name = fileResource.VisibleName;
                        SetDesignerScreen(ViewModel.CurrentScreenIndex);
                    }
                }
                else
                {
                    // A resource that wasn't found, or whose type is neither Image nor Script,
                    // gets an information message; an Image resource matches neither branch, so
                    // nothing opens for it.
                    if (byIdOrPathOrSourceValue == null || (byIdOrPathOrSourceValue.Type != ResourceInfoTypes.Image && byIdOrPathOrSourceValue.Type != ResourceInfoTypes.Script))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_"));
                    }
                    else if (byIdOrPathOrSourceValue.Type == ResourceInfoTypes.Script)
                    {
                        // For scripts, e.Data serves as a path relative to the temporary package
                        // resources folder.
                        string text = e.Data;
                        string tempPackageResourcesFolderPath = ViewModel.TempPackageResourcesFolderPath;
                        // Only names ending in ".lua" are opened, and EndsWith here is
                        // case-sensitive, so ".LUA" leads to the warning below.
                        if (text.EndsWith(".lua"))
                        {
                            // For example, "scripts/main.lua" becomes the temp folder joined with
                            // "scripts/main.lua", and the dialog shows the name "main.lua".
                            string path = Path.Combine(tempPackageResourcesFolderPath, text);
                            if (File.Exists(path))
                            {
                                string script = File.ReadAllText(path);
                                // The script opens in a modal dialog and its result is ignored, so
                                // this handler writes nothing back.
                                new EditScriptDataDialog(new FileScriptInfo
                                {
                                    Script = script,
                                    Name = text.Split('/').Last(),
                                    Path = text
                                }, byIdOrPathOrSourceValue.FileName)
                                {
                                    Owner = this
                                }.ShowDialog();
                                return;
                            }
                        }
                        // Reached when the name doesn't end in ".lua" or the file is absent from
                        // the temp folder.
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToOpenScriptFile_0_"), text ?? "n/a");
                    }
                }
            });
        }

        private void OnDeleteResourceCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                // If e.Item isn't a leaf, the as-cast passes null on to DeleteResource.
                DeleteResource(this, e.Item as TreeViewLeafItem);
            });
        }

        /// <summary>
        /// Expands every resource folder under the resource root, touching only the folders still
        /// collapsed.
        /// </summary>
        private void OnExpandResourceFoldersCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRun(delegate
            {
                GetResourceRoot().GetSpecialNodes(TreeViewNodeItemTypes.ResourceFolder).Where((TreeViewNodeItem s) => !s.IsExpanded).ForEach(delegate (TreeViewNodeItem node)
                {
                    node.IsExpanded = true;
                });
                // Refresh makes the tree view regenerate its items so the changed IsExpanded
                // values show.
                PackageExplorerTreeView.Items.Refresh();
            });
        }

        /// <summary>
        /// Collapses every expanded resource folder under the resource root and refreshes the tree
        /// view to show the change.
        /// </summary>
        private void OnCollapseResourceFoldersCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRun(delegate
            {
                GetResourceRoot().GetSpecialNodes(TreeViewNodeItemTypes.ResourceFolder).Where((TreeViewNodeItem s) => s.IsExpanded).ForEach(delegate (TreeViewNodeItem node)
                {
                    node.IsExpanded = false;
                });
                PackageExplorerTreeView.Items.Refresh();
            });
        }

        /// <summary>
        /// Adds a subfolder to the selected resource folder after asking for a name and validating
        /// it against the names of the folder's existing children.
        /// </summary>
        private void OnAddResourceFolderCommandExecuted(object sender, Obdenix.Designer.Core.TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                TreeViewNodeItem treeViewNodeItem = e.Item as TreeViewNodeItem;
                // The scope stays open for the whole dialog, so the names stored below can be read
                // while ValidateFolderName runs, and are dropped once the folder is added or the
                // dialog is cancelled.
                using (ObjectContext.BeginScope())
                {
                    // The existing children's names are copied into an array before the dialog
                    // opens, so it holds the children present at that moment.
                    ObjectContext.Set("Names", (from i in treeViewNodeItem.Children.Cast<TreeViewBaseItem>()
                                                select i.Name).ToArray());
                    GeneralTextInputDialog generalTextInputDialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_AddFolder"), ResourcesHelper.GetValue("_General_Name"), ValidateFolderName)
                    {
                        Owner = this
                    };
                    if (generalTextInputDialog.ShowDialog().GetValueOrDefault())
                    {
                        // The confirmed text in NewValue becomes the new folder's name under the
                        // selected node.
                        ViewModel.AddResourceFolder(treeViewNodeItem, generalTextInputDialog.NewValue);
                    }
                }
            });
        }
    }
}
