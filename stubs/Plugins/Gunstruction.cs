// Stand-in for the Gunstruction namespace (imported by AssetBundleDownloadRequest.cs), which src/ imports but never uses.
namespace Gunstruction
{
	public static class Placeholder { }
}
