using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
	/// <summary>
	///   Resource containing data from SharePoint
	/// </summary>
	public class SharePointResource
		: CloudResource
	{
		private readonly MicrosoftGraphHelper _helper = new();
		#region constructor

		/// <summary>
		///   Create a empty resource
		/// </summary>
		public SharePointResource() { }

		/// <summary>
		///   Create resource with source
		/// </summary>
		/// <param name="source"> Path to the file or folder on SharePoint. </param>
		public SharePointResource(string source)
			: base(source) { }

		/// <summary>
		///   Create resource with id and source
		/// </summary>
		/// <param name="id"> Id of the resource. </param>
		/// <param name="source"> Path to the file or folder on SharePoint. </param>
		public SharePointResource(string id, string source)
			: base(id, source) { }

		#endregion


		#region protected methods

		/// <summary>
		///   Load the resource.
		/// </summary>
		protected override Task<byte[]> GetContentAsync()
		{
			// Any other connection type, including none, is rejected before a request is made.
			if (Connection is not SharePointResourceConnection connection)
				throw new ConnectionNotFoundException(typeof(SharePointResource));
			
			// No cancellation token is passed, so this download cannot be cancelled from here.
			return _helper.GetFileContentByteArray(connection.Token, Source, CancellationToken.None);
		}

		#endregion


		#region global methods

		/// <summary>
		///   Create a SharePointResource witch was serialized with ToXml().
		/// </summary>
		/// <param name="element"> Xml fragment which was created by the ToXml() methode. </param>
		public static SharePointResource FromXml(XElement element)
		{
			var resource = new SharePointResource();
			
			// The shared FromXml checks the element name "SharePointResource" and fills the empty
			// instance.
			return FromXml(resource, element, "SharePointResource");
		}

		#endregion
	}
}
