// Stand-in for the WPF imaging types that WebClipPayload calls (PresentationCore, which Mono does
// not have). Images are decoded and encoded through Mono's System.Drawing.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Only one member each here; WPF's BitmapCreateOptions and BitmapCacheOption also have others,
    /// such as IgnoreImageCache and OnLoad.
    /// </summary>
    public enum BitmapCreateOptions { None }

    public enum BitmapCacheOption { Default }

    public abstract class BitmapSource : ImageSource
    {
        internal abstract Image Image { get; }
    }

    public class BitmapImage : BitmapSource
    {
        Image image;

        public Stream StreamSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public BitmapCacheOption CacheOption { get; set; }

        /// <summary>
        /// Empty here; in WPF BeginInit starts initialization, and EndInit throws
        /// InvalidOperationException without it.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
            image = Image.FromStream(StreamSource);
        }

        internal override Image Image
        {
            get { return image; }
        }
    }

    public class BitmapFrame : BitmapSource
    {
        readonly BitmapSource source;

        BitmapFrame(BitmapSource source)
        {
            this.source = source;
        }

        public static BitmapFrame Create(BitmapSource source)
        {
            return new BitmapFrame(source);
        }

        internal override Image Image
        {
            get { return source.Image; }
        }
    }

    public abstract class BitmapEncoder
    {
        readonly ImageFormat format;

        protected BitmapEncoder(ImageFormat format)
        {
            this.format = format;
        }

        public IList<BitmapFrame> Frames { get; } = new List<BitmapFrame>();

        public void Save(Stream stream)
        {
            Frames[0].Image.Save(stream, format);
        }
    }

    public class PngBitmapEncoder : BitmapEncoder
    {
        public PngBitmapEncoder() : base(ImageFormat.Png)
        {
        }
    }
}
