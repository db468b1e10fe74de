/*
 * Holds the settings for a list built from the files in a network folder: the UNC folder path,
 * whether subfolders are searched, and whether folders are included as entries. It offers a typed
 * view of the connection, copies the three settings when cloned, and writes them after the
 * inherited XML elements.
 */
using System;
using System.Globalization;
using System.Xml;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Newtonsoft.Json;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
  [DisplayIcon("pb_datasource_domain")]
  internal class NetworkFilesListElementInfo : ReloadableListElementInfo
  {
		#region Properties

    private string _uncFolder;
    public string UNCFolder
    {
      get
      {
        return _uncFolder;
      }
      // A null path is stored as an empty string, so the getter returns null only when no value
      // has been assigned yet.
      set
      {
        SetProperty(value ?? String.Empty, ref _uncFolder);
      }
    }

    private bool _checkSubfolders;
    public bool CheckSubfolders
    {
      get
      {
        return _checkSubfolders;
      }
      set
      {
        SetProperty(value, ref _checkSubfolders);
      }
    }

    private bool _includeFolders;
    public bool IncludeFolders
    {
      get
      {
        return _includeFolders;
      }
      set
      {
        SetProperty(value, ref _includeFolders);
      }
    }

		/// <summary>
		/// Typed view of the inherited connection; the getter yields null when the stored
		/// connection is of another type, and JsonIgnore keeps this alias out of JSON output.
		/// </summary>
		[JsonIgnore]
		public new NetworkShareFileDirectResourceConnectionInfo Connection
		{
			get
			{
				return base.Connection as NetworkShareFileDirectResourceConnectionInfo;
			}
			set
			{
				base.Connection = value;
			}
		}

		#endregion

		#region Constructors

		public NetworkFilesListElementInfo() : this(null) {}

    public NetworkFilesListElementInfo(string name) : base(name)
    {
      this.Licenses = [License.Professional, License.Enterprise, License.Community];
    }

    #endregion


    protected override object CloneOverride()
    {
      return new NetworkFilesListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As(delegate(NetworkFilesListElementInfo c)
      {
        c.UNCFolder = this.UNCFolder;
        c.CheckSubfolders = this.CheckSubfolders;
        c.IncludeFolders = this.IncludeFolders;
      }));
    }

    /// <summary>
    /// The folder comes after the inherited elements, and the two flags are written as "True" or
    /// "False".
    /// </summary>
    protected override void WriteXmlElements(XmlTextWriter writer)
    {
      base.WriteXmlElements(writer);

      writer.WriteElementString("UNCFolder", UNCFolder);
      writer.WriteElementString("CheckSubfolders", CheckSubfolders.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("IncludeFolders", IncludeFolders.ToString(CultureInfo.InvariantCulture));
    }
  }
}
