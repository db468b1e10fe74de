/*
 * Loads a serialized resource list into the running application's resource manager. The root
 * element is checked first, then each child element is matched by local name against ten resource
 * kinds, turned into a resource object by that kind's FromXml, and added to the manager in
 * document order. An unrecognised child stops the loop with an exception, and resources added
 * before it stay in the manager.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	/// <summary>
	///   Get access to the resource manager and deserialize resource from xml fragments.
	/// </summary>
	public static class Resources
	{
		#region global methods

		/// <summary>
		///   Create an resource witch was serialized with resource.ToXml().
		/// </summary>
		/// <param name="element"> xml fragment which was created by resource.ToXml() methode. </param>
		public static void FromXml(XElement element)
		{
			// The root is checked before manager access is requested and before any child is read.
			element.ThrowIfNameAndTypeIsNotValid("Resources");

			// Access to the resource manager is checked once, and the manager reference read next
			// is shared by every child added below.
			RuntimeApplication.Current.CheckAccess(RA.ResourceManager);
			IResourceManager manager = RuntimeApplication.Current.ResourceManager;

			foreach (XElement current in element.Elements())
			{
				// Only the local name is compared, ordinally, so case must match exactly and any
				// XML namespace is ignored; GoogleDriveResource and GoogleDriveResource2 are
				// separate kinds.
				if (current.Name.LocalName.Equals("FileResource", StringComparison.Ordinal))
				{
					manager.AddResource(FileResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("UrlResource", StringComparison.Ordinal))
				{
					manager.AddResource(UrlResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("DropboxResource", StringComparison.Ordinal))
				{
					manager.AddResource(DropboxResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("OneDriveResource", StringComparison.Ordinal))
				{
					manager.AddResource(OneDriveResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("SharePointResource", StringComparison.Ordinal))
				{
					manager.AddResource(SharePointResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("MicrosoftGraphResource", StringComparison.Ordinal))
				{
					manager.AddResource(MicrosoftGraphResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("NetworkShareFileDirectResource", StringComparison.Ordinal))
				{
					manager.AddResource(NetworkShareFileDirectResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("GoogleDriveResource", StringComparison.Ordinal))
				{
					manager.AddResource(GoogleDriveResource.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("GoogleDriveResource2", StringComparison.Ordinal))
				{
					manager.AddResource(GoogleDriveResource2.FromXml(current));
				}
				else if (current.Name.LocalName.Equals("HubResource", StringComparison.Ordinal))
				{
					manager.AddResource(HubResource.FromXml(current));
				}
                else
				{
					// Children after the unknown one are never read.
					throw new MessageException("Unknown XML child element " + current.Name.LocalName);
				}
			}
		}

		#endregion
	}
}
