/*
 * Returns the folder a file dialog should start in: the path saved in the application settings, or
 * the user's Documents folder when that path is unusable.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.Helpers;

internal class FileDialogHelper
{
    public static string GetFileDialogPath()
    {
        string dialogPath = Settings.Default.FileDialogPath;

        // An empty setting or a folder deleted since it was saved both fall back.
        if (string.IsNullOrWhiteSpace(dialogPath) || !Directory.Exists(dialogPath))
        {
            dialogPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        return dialogPath;
    }
}
