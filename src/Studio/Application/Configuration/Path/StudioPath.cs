/*
 * Defines one typed wrapper per application path, so each path can be injected and looked up by
 * its own type instead of as a bare string. Each nested class passes its path to StudioPathBase,
 * which stores it and registers the newest instance as that type's static Instance. Some
 * constructors append a trailing slash so callers can concatenate file names directly; the others
 * keep the path exactly as given.
 */
namespace Studio.Application.Configuration.Path
{
	public static class StudioPath
	{
		/// <summary>
		/// Because StudioPathBase&lt;T&gt; is generic over the class itself, each wrapper has its
		/// own static Instance; AppDirectory.Instance and AppDataDirectory.Instance never overwrite
		/// one another.
		/// </summary>
		public class AppDirectory : StudioPathBase<AppDirectory>
		{
			public AppDirectory(string path) : base(path) { }
		}
		
		public class AppDataDirectory : StudioPathBase<AppDataDirectory>
		{
			public AppDataDirectory(string path) : base(path) { }
		}
		
		public class CustomColliderDirectory : StudioPathBase<CustomColliderDirectory>
		{
			/// <summary>
			/// Appends "/", so "C:/Data" becomes "C:/Data/"; an input that already ends in "/" gets
			/// a second one.
			/// </summary>
			public CustomColliderDirectory(string path) : base($"{path}/") { }
		}
		
		/// <summary>
		/// The official brick wrappers here and below, and CurrentDirectory, append the slash in
		/// the same way.
		/// </summary>
		public class OfficialBrickPartsDirectory : StudioPathBase<OfficialBrickPartsDirectory>
		{
			public OfficialBrickPartsDirectory(string path) : base($"{path}/") { }
		}
		
		public class OfficialBrickColliderDirectory : StudioPathBase<OfficialBrickColliderDirectory>
		{
			public OfficialBrickColliderDirectory(string path) : base($"{path}/") { }
		}
		
		public class OfficialBrickConnectivityDirectory : StudioPathBase<OfficialBrickConnectivityDirectory>
		{
			public OfficialBrickConnectivityDirectory(string path) : base($"{path}/") { }
		}
		
		public class OfficialBricksDirectory : StudioPathBase<OfficialBricksDirectory>
		{
			public OfficialBricksDirectory(string path) : base($"{path}/") { }
		}
		
		public class CurrentDirectory : StudioPathBase<CurrentDirectory>
		{
			public CurrentDirectory(string path) : base($"{path}/") { }
		}

		/// <summary>
		/// From here on every path is stored unchanged, so callers must add their own separator
		/// when joining names.
		/// </summary>
		public class TemporaryCacheDirectory : StudioPathBase<TemporaryCacheDirectory>
		{
			public TemporaryCacheDirectory(string path) : base(path) {}
		}
		
		public class ThumbnailCacheDirectory : StudioPathBase<ThumbnailCacheDirectory>
		{
			public ThumbnailCacheDirectory(string path) : base(path) {}
		}
		
		public class CachedApplicationDataDirectory : StudioPathBase<CachedApplicationDataDirectory>
		{
			public CachedApplicationDataDirectory(string path) : base(path) {}
		}
		public class CachedGalleryDataDirectory : StudioPathBase<CachedGalleryDataDirectory>
		{
			public CachedGalleryDataDirectory(string path) : base(path) { }
		}

		public class PhotorealisticRendererDirectory : StudioPathBase<PhotorealisticRendererDirectory>
		{
			public PhotorealisticRendererDirectory(string path) : base(path) {}
		}

		public class PhotorealisticRendererBinary : StudioPathBase<PhotorealisticRendererBinary>
		{
			public PhotorealisticRendererBinary(string path) : base(path) {}
		}

		public class CustomColorDirectory : StudioPathBase<CustomColorDirectory>
		{
			public CustomColorDirectory(string path) : base(path) { }
		}
		
		public class CustomColorSettings : StudioPathBase<CustomColorSettings>
		{
			public CustomColorSettings(string path) : base(path) { }
		}
		
		public class CustomConnectivityDirectory : StudioPathBase<CustomConnectivityDirectory>
		{
			public CustomConnectivityDirectory(string path) : base(path) { }
		}

		public class CustomPartsDirectory : StudioPathBase<CustomPartsDirectory>
		{
			public CustomPartsDirectory(string path) : base(path) { }
		}
		
		
		public class LDrawHomeDirectory : StudioPathBase<LDrawHomeDirectory>
		{
			public LDrawHomeDirectory(string path) : base(path) { }
		}

		public class NewPartsDirectory : StudioPathBase<NewPartsDirectory>
		{
			public NewPartsDirectory(string path) : base(path) { }
		}
		
		/// <summary>
		/// NewPartsUpdatePathList takes this wrapper and reads its Path to list the numbered update
		/// folders.
		/// </summary>
		public class NewPartsUpdatesDirectory : StudioPathBase<NewPartsUpdatesDirectory>
		{
			public NewPartsUpdatesDirectory(string path) : base(path) { }
		}

		public class PatcherDirectory : StudioPathBase<PatcherDirectory>
		{
			public PatcherDirectory(string path) : base(path) { }
		}

		public class PatcherUpdateZipFile : StudioPathBase<PatcherUpdateZipFile>
		{
			public PatcherUpdateZipFile(string path) : base(path) { }
		}
		
		public class CachedContestSubmodelPartsDirectory : StudioPathBase<CachedContestSubmodelPartsDirectory>
		{
			public CachedContestSubmodelPartsDirectory(string path) : base(path) { }
		}
		
		/// <summary>
		/// Adding another wrapper means a new nested class with the same one-line constructor; its
		/// path must be non-empty to pass Validate.
		/// </summary>
		public class ReplaceInfoDirectory : StudioPathBase<ReplaceInfoDirectory>
		{
			public ReplaceInfoDirectory(string path) : base(path) { }
		}
	}
}
