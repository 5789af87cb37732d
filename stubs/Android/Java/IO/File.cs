// Stand-in of the device (Mono.Android): Java.IO.File over the host's file system.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public File(Java.Net.URI uri) : this(new System.Uri(uri.ToString()).LocalPath) { }

		public string AbsolutePath { get; private set; }
		public bool Exists() { return System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath); }
		public long Length() { return System.IO.File.Exists(AbsolutePath) ? new System.IO.FileInfo(AbsolutePath).Length : 0; }
		public bool Delete()
		{
			if (System.IO.File.Exists(AbsolutePath)) { System.IO.File.Delete(AbsolutePath); return true; }
			// A non-empty directory throws here, where Java's delete returns false.
			if (System.IO.Directory.Exists(AbsolutePath)) { System.IO.Directory.Delete(AbsolutePath); return true; }
			return false;
		}
		public override string ToString() { return AbsolutePath; }
	}
}
