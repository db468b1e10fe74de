/*
 * Supports showing chat messages and their attachments. A template selector picks the user or
 * assistant template for each chat message. The attachment type holds a file's name and bytes,
 * plus a media type worked out once from the file extension.
 */
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Syncfusion.Windows.Controls.RichTextBoxAdv;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Both templates are set from outside, typically in XAML, and are returned as they are.
/// </summary>
public class ChatRoleItemDataTemplateSelector : DataTemplateSelector
{
    private DataTemplate _userTemplate;
    private DataTemplate _botTemplate;

    public DataTemplate UserTemplate
    {
        get => _userTemplate;
        set
        {
            if (ReferenceEquals(_userTemplate, value))
                return;

            _userTemplate = value;
        }
    }

    public DataTemplate BotTemplate
    {
        get => _botTemplate;
        set
        {
            if (ReferenceEquals(_botTemplate, value))
                return;

            _botTemplate = value;
        }
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Items that are not chat messages get an empty template. A role other than User or
        // Assistant throws.
        if (item is not PbChatControl.ChatMessage message)
            return new DataTemplate();

        return message.Role switch
        {
            ChatRole.User => UserTemplate,
            ChatRole.Assistant => BotTemplate,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}

public class ChatAttachmentItem
{
    /// <summary>
    /// MediaType is fixed at construction from the file name alone and never reads the bytes.
    /// </summary>
    public ChatAttachmentItem(string fileName, byte[] data)
    {
        FileName = fileName;
        Data = data;
        MediaType = GuessMediaType(fileName);
    }

    public string FileName { get; }

    public byte[] Data { get; }

    public string MediaType { get; }

    /// <summary>
    /// The extension is lower-cased, so "Report.PDF" maps to application/pdf. A missing or unlisted
    /// extension falls back to application/octet-stream.
    /// </summary>
    private static string GuessMediaType(string fileName)
    {
        string? ext = Path.GetExtension(fileName)?.ToLowerInvariant();
        return ext switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".pdf" => "application/pdf",
            ".csv" => "text/csv",
            ".json" => "application/json",
            ".xml" => "application/xml",
            ".md" => "text/markdown",
            ".txt" or ".tsv" or ".log" or ".ini" => "text/plain",
            ".html" or ".htm" => "text/html",
            ".yml" or ".yaml" => "application/yaml",
            _ => "application/octet-stream"
        };
    }
}
