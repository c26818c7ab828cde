// Stand-in for the Java side of the Android platform (Java.Lang, Java.IO, Java.Util, Java.Interop): called members only, on .NET types.
using System;
using System.IO;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    /// <summary>A Java string, as results of Java-side tasks come back.</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value) => this.value = value;

        public override string ToString() => value;
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean False = new Boolean(false);
        public static readonly Boolean True = new Boolean(true);

        readonly bool value;

        public Boolean(bool value) => this.value = value;

        public bool BooleanValue() => value;
    }

    public sealed class Class : Object
    {
        Class() { }

        public static Class FromType(Type type) => new Class();
    }
}

namespace Java.IO
{
    /// <summary>A path on this machine's disk.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = Path.GetFullPath(path);

        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        public bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath))
                System.IO.File.Delete(AbsolutePath);
            else if (Directory.Exists(AbsolutePath))
                Directory.Delete(AbsolutePath);
            else
                return false;
            return true;
        }

        public override string ToString() => AbsolutePath;
    }

    /// <summary>An open file, named by its path.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) => Path = path;

        internal string Path { get; }
    }

    public class InputStream : Java.Lang.Object
    {
        readonly Stream stream;

        internal InputStream(Stream stream) => this.stream = stream;

        /// <summary>As in Java: the count read, or -1 at the end.</summary>
        public int Read(byte[] buffer)
        {
            int read = stream.Read(buffer, 0, buffer.Length);
            return read == 0 && buffer.Length > 0 ? -1 : read;
        }

        public void Close() => stream.Dispose();
    }

    public class OutputStream : Java.Lang.Object
    {
        readonly Stream stream;

        internal OutputStream(Stream stream) => this.stream = stream;

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        public void Close() => stream.Dispose();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string name) : base(System.IO.File.Exists(name) ? System.IO.File.OpenRead(name) : throw new FileNotFoundException(name + " (No such file or directory)")) { }
    }

    public class FileNotFoundException : Exception
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(FileDescriptor fd) : base(System.IO.File.Create(fd.Path)) { }
    }
}

namespace Java.Util
{
    /// <summary>Only imported by the head; nothing of it is called.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        Locale() { }
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under the given name (the JavaScript bridge).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
