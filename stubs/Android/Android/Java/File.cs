// Stand-in for Java.IO.File (Mono.Android): a path on this machine.
namespace Java.IO
{
    public class File
    {
        public File(string path) { Path = path; }

        public string Path { get; }
    }
}
