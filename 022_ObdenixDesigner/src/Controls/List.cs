/*
 * Pairs a list model with an item template that a list box keeps in its Tag. ListBoxEx hands that
 * pair to List.SetItemTemplate whenever its items are reset, and only then runs the base handling.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using System.Windows.Documents;

namespace Obdenix.Designer.Controls;

internal class ItemTemplateContext
{
    public ListElementInfo ItemsSource { get; }
    public string ItemTemplate { get; }

    public ItemTemplateContext(ListElementInfo itemsSource, string itemTemplate)
    {
        // A null list model becomes an empty ListElementInfo, so ItemsSource is never null.
        this.ItemsSource = itemsSource ?? new ListElementInfo();
        // A blank template is stored as null.
        this.ItemTemplate = itemTemplate.IsNullOrWhiteSpace() ? null : itemTemplate;
    }
}

internal class ListBoxEx : System.Windows.Controls.ListBox
{
    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        // Only a Reset reapplies the template; adding or removing single items goes straight to
        // the base.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            if (this.Tag is ItemTemplateContext context)
            {
                List.SetItemTemplate(this, context);
            }
        }

        base.OnItemsChanged(e);
    }
}

internal class ListBox2Ex : System.Windows.Controls.ListBox
{ }
