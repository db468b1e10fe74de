/*
 * Abstract base for stored connection definitions. It holds Id, Name, ConnectionType, the hub flag
 * and the runtime type name used to rebuild the right subclass when loading. Equality, encryption
 * and decryption work by reflection over every public property of the runtime type, so properties
 * a subclass adds take part automatically. Cloning is split in two: a subclass creates the
 * instance in CloneOverride, then chains CloneProperties up to this class, which copies the shared
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ConnectionManager;

public abstract class ConnectionInfo : InfoObject
{
    private string _id;

    private string _name;

    private ConnectionTypeEnum? _connectionType;

    private bool _isHubSynchronized;

    public string Id
    {
        get
        {
            return _id;
        }
        set { this.SetProperty(value ?? string.Empty, ref _id); }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set { this.SetProperty(value ?? string.Empty, ref _name); }
    }

    public ConnectionTypeEnum? ConnectionType
    {
        get
        {
            return _connectionType;
        }
        // Null is replaced by Regular, so after construction the getter returns a value.
        set { this.SetProperty(value ?? ConnectionTypeEnum.Regular, ref _connectionType); }
    }

    public bool IsHubSynchronized
    {
        get
        {
            return _isHubSynchronized;
        }
        set { this.SetProperty(value, ref _isHubSynchronized); }
    }

    public ConnectionInfo()
    {
        // Records the runtime type, not ConnectionInfo; for example, a Rockwell instance stores
        // "Obdenix.Designer.ConnectionManager.RockwellConnectionInfo".
        ElementTypeName = GetType().FullName;
        Id = string.Empty;
        // The initial name is whatever the helper builds from an empty string, not an empty name.
        Name = ConnectionManagerHelper.CreateNameFromString(string.Empty);
        ConnectionType = ConnectionTypeEnum.Regular;
    }

    [JsonProperty]
    // only needed to recreate Element when loading from file
    public string ElementTypeName { get; private set; }

    /// <summary>
    /// Equals the specified object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>
    /// True if objects are equals.
    /// </returns>
    public override bool Equals(object obj)
    {
        return this.Equals(obj, null);
    }

    /// <summary>
    /// Equals the specified object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="forbidden">Forbidden properties.</param>
    /// <returns>True if objects are equals.</returns>
    public bool Equals(object obj, List<string> forbidden)
    {
        // Objects of different runtime types are never equal, even when their shared fields match.
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }

        var props = this.GetType().GetProperties();
        foreach (var propertyInfo in props)
        {
            var ownValue = propertyInfo.GetValue(this);
            var valObj = propertyInfo.GetValue(obj);
            if (propertyInfo.Name.Equals("HasChanges",
                    StringComparison.InvariantCulture))
            {
                // HasChanges is skipped so that edit-tracking state does not make two otherwise
                // identical connections unequal.
                continue;
            }

            // Names in forbidden are matched ignoring case, so "name" also excludes Name.
            if (forbidden != null && forbidden.Contains(propertyInfo.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            // Two nulls count as equal. A null on this side against a value on the other is
            // unequal.
            if (ownValue == null && valObj != null)
            {
                return false;
            }

            if (ownValue != null)
            {
                // A non-null own value is compared with its own Equals; for example, "a" against
                // null returns false.
                if (!ownValue.Equals(valObj))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Replaces every public writable string property except Id and Name with CryptoHelper's output
    /// for that value and key. Non-string settings such as ports stay in plain form, and Id stays
    /// readable for lookups.
    /// </summary>
    public void EncryptConnection(string key)
    {
        var props = this.GetType().GetProperties();
        foreach (var propertyInfo in props)
        {
            if (!propertyInfo.PropertyType.Equals(typeof(string)) || !propertyInfo.CanWrite ||
                propertyInfo.Name.Equals("Id", (StringComparison.InvariantCulture))
                || propertyInfo.Name.Equals("Name", StringComparison.InvariantCulture))
            {
                continue;
            }

            var encryptedContent = CryptoHelper.EncryptText(propertyInfo.GetValue(this) as string, key);
            propertyInfo.SetValue(this, encryptedContent);
        }
    }

    /// <summary>
    /// Mirrors EncryptConnection over the same set of properties, using CryptoHelper.DecryptText
    /// with the given key.
    /// </summary>
    public void DecryptConnection(string key)
    {
        var props = this.GetType().GetProperties();
        foreach (var propertyInfo in props)
        {
            if (!propertyInfo.PropertyType.Equals(typeof(string)) || !propertyInfo.CanWrite ||
                propertyInfo.Name.Equals("Id", (StringComparison.InvariantCulture))
                || propertyInfo.Name.Equals("Name", StringComparison.InvariantCulture))
            {
                continue;
            }

            var encryptedContent = CryptoHelper.DecryptText(propertyInfo.GetValue(this) as string, key);
            propertyInfo.SetValue(this, encryptedContent);
        }
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<ConnectionInfo>(c =>
        {
            // ElementTypeName is not copied because the clone's own constructor already set it.
            c.Id = Id;
            c.Name = Name;
            c.ConnectionType = ConnectionType;
            c.IsHubSynchronized = IsHubSynchronized;
        }));
    }

    public override string ToString()
    {
        return Name;
    }
}
