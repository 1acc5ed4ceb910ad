namespace Rennodex.Converter.CommonTypes
{
    /// <summary>A chromatogram of a project: the file of its package in the project's folder.</summary>
    public class ChromatogramBase
    {
        public ChromatogramBase(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return System.IO.Path.GetFileNameWithoutExtension(Path);
        }
    }

    /// <summary>Told after each chromatogram read: how many are read so far.</summary>
    public delegate void ProgressEventHandler(int position);
}
