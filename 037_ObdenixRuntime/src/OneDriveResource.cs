/*
 * Fetches a file's bytes through a OneDrive connection's token, using Source as the file
 * reference, via a shared MicrosoftGraphHelper.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;

namespace Obdenix.Runtime
{
    public class OneDriveResource : CloudResource
    {
        /// <summary>
        /// One helper per resource instance, reused on every load.
        /// </summary>
        private readonly MicrosoftGraphHelper _helper = new MicrosoftGraphHelper();

        public OneDriveResource()
        {

        }


        public OneDriveResource(string source) : base(source)
        {

        }

        public OneDriveResource(string id, string source) : base(id, source)
        {

        }

        protected override Task<byte[]> GetContentAsync()
        {
            if(Connection is ConnectionManager.OneDriveResourceConnection con)
            {
                // The helper's task is returned without awaiting, so its exceptions surface to the
                // caller of GetContentAsync.
                return _helper.GetFileContentByteArray(con.Token, Source);
            }
            else
            {
                throw new ConnectionNotFoundException(typeof(OneDriveResource));
            }
        }

        public static OneDriveResource FromXml(XElement element)
        {
            return FromXml(new OneDriveResource(), element, "OneDriveResource");
        }
    }
}
