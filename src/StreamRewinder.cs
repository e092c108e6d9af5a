namespace DravoTec.WinForms.Annotation
{
    [System.Serializable()]
    internal class StreamRewinder
    {
        internal System.IO.Stream Source;
        public StreamRewinder(System.IO.Stream source)
        {
            Source = source;
        }
        public System.IO.Stream Rewind()
        {
            // A null source is returned as null without seeking.
            if (Source != null)
            {
                // Seek needs a seekable stream, so the caller reads from the first byte again.
                Source.Seek(0L, System.IO.SeekOrigin.Begin);
            }

            return Source;
        }
    }
}
