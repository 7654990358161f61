// Stand-in for the Contentful SDK's asset type (the SDK is not served): a linked file, of which
// QuaraTix reads the URL.
namespace Contentful.Core.Models
{
    public class Asset
    {
        public AssetFile File { get; set; }
    }

    public class AssetFile
    {
        /// <summary>
        /// Absolute or protocol-relative ("//host/path") address of the file.
        /// </summary>
        public string Url { get; set; }
    }
}
