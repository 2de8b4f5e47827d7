// Stand-in for Android (Mono.Android): the Java.* types the app uses, written from the app's calls.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Android object; Dispose releases nothing here, as there is no Java peer.
    /// </summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// A file path, as java.io.File.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name))
        {
        }

        public string Path { get; }

        public string AbsolutePath
        {
            get { return Path; }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Java.Util
{
    // The app imports this namespace for nothing in it; a namespace needs one type to exist.
    internal class Namespace
    {
    }
}
