/*
 * Models a web clip payload that is read from a dictionary and written back into one. Both
 * constructors pass a dictionary to InitializeWithDictionary: the parameterless one uses an
 * embedded template plist, the other uses the caller's dictionary. InitializeWithDictionary
 * assigns each value through the property setters, so every load goes through
 * CheckPropertyChanged, and Label and URL also go through their validators. ToDictionary starts
 * from the base serialization, replaces the display name and description, and appends the clip
 * keys. The icon is written out as PNG bytes and rebuilt with CreateImage. The validators share
 * the inherited InvalidPropertyNames collection, adding or removing "Label" and "URL" to record
 * which fields currently fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Com.Apple.DTConfigKit
{
    public class WebClipPayload : Payload
    {
        #region private
        bool _isRemovable;
        bool _isFullscreen;
        bool _isPrecomposed;
        string _label;
        string _url;
        ImageSource mImageSource;
        
        public bool IsPrecomposed
        {
            get
            {
                return _isPrecomposed;
            }
            set
            {
                this.CheckPropertyChanged<bool>("IsPrecomposed", ref _isPrecomposed, ref value);
            }
        }

        public bool IsFullScreen
        {
            get
            {
                return _isFullscreen;
            }
            set
            {
                this.CheckPropertyChanged<bool>("IsFullScreen", ref _isFullscreen, ref value);
            }
        }

        public bool IsRemovable
        {
            get
            {
                return _isRemovable;
            }
            set
            {
                this.CheckPropertyChanged<bool>("IsRemovable", ref _isRemovable, ref value);
            }
        }
        
        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                // The validator's return value is ignored, so the value is stored whether or not
                // it passes. A failing URL is only recorded in InvalidPropertyNames.
                this.ValidateURL(ref value);
                this.CheckPropertyChanged<string>("URL", ref this._url, ref value);
            }
        }
        
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                // As with URL, an empty label is still stored. The validator only records the
                // failure.
                this.ValidateLabel(ref value);
                this.CheckPropertyChanged<string>("Label", ref this._label, ref value);
            }
        }

        public ImageSource Icon
        {
            get
            {
                return mImageSource;
            }
            set
            {
                this.CheckPropertyChanged<ImageSource>("Icon", ref mImageSource, ref value);
            }
        }

        public override String IdentifierSuffix
        {
            get
            {
                return "webclip";
            }
        }

        /// <summary>
        /// This is the embedded template resource that the parameterless constructor loads for its
        /// starting values.
        /// </summary>
        static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBWebClipContentTemplate.plist";
        static string kWebClipPayloadType = "com.apple.webClip.managed";
        static string kMCWebClipURLKey = "URL";
        static string kMCWebClipLabelKey = "Label";
        static string kMCWebClipIconKey = "Icon";
        public static string kMCWebClipFullScreenKey = "FullScreen";
        public static string kMCWebClipPrecomposedKey = "Precomposed";
        static string kMCWebClipIsRemovableKey = "IsRemovable";
        
        #endregion
        
        public WebClipPayload()
            : base()
        {
            IDictionary<object, object> d = GetResourcePlistNamed(TemplatePlistName);
            this.InitializeWithDictionary(d);
        }

        public WebClipPayload(IDictionary<object, object> d)
            : base(d)
        {
            this.InitializeWithDictionary(d);
        }

        public void InitializeWithDictionary(IDictionary<object, object> d)
        {
            base.InitializeWithDictionary(d);

            // A missing key yields "", which ValidateLabel flags, so a fresh dictionary without a
            // label starts with "Label" listed as invalid.
            this.Label = StringForKey(d, kMCWebClipLabelKey, "");
            // A missing key yields "", and new Uri("") throws. ValidateURL catches the exception
            // and lists "URL" as invalid.
            this.URL = StringForKey(d, kMCWebClipURLKey, "");
            // IsRemovable defaults to true when the key is absent, while FullScreen and
            // Precomposed default to false.
            this.IsRemovable = BooleanForKey(d, kMCWebClipIsRemovableKey, true);
            this.IsFullScreen = BooleanForKey(d, kMCWebClipFullScreenKey, false);
            this.IsPrecomposed = BooleanForKey(d, kMCWebClipPrecomposedKey, false);

            // When no icon bytes are present, Icon is left as it was rather than cleared.
            Byte[] iconData = ByteArrayForKey(d, kMCWebClipIconKey, null);
            if (iconData != null)
            {
                this.Icon = WebClipPayload.CreateImage(iconData);
            }
        }

        public override IDictionary<object, object> ToDictionary()
        {
            // The Add calls below require that the base dictionary not already hold those keys,
            // because IDictionary.Add throws on a duplicate key. Only the display name and
            // description are removed first.
            IDictionary<object, object> d = base.ToDictionary();
            if (d.ContainsKey(kPayloadDisplayName))
            {
                d.Remove(kPayloadDisplayName);
            }
            // For example, a Label of "Docs" gives the display name "Web Clip (Docs)".
            d.Add(kPayloadDisplayName, "Web Clip (" + this.Label + ")");

            if (d.ContainsKey(kPayloadDescription))
            {
                d.Remove(kPayloadDescription);
            }
            d.Add(kPayloadDescription, "Adds a Web Clip.");

            d.Add(kPayloadType, kWebClipPayloadType);
            
            d.Add(kMCWebClipURLKey, this.URL);
            d.Add(kMCWebClipLabelKey, this.Label);
            if (this.Icon != null)
            {
                d.Add(kMCWebClipIconKey, this.GetEncodedImageData(this.Icon));
            }
            // FullScreen and Precomposed are written only when true. On reload an absent key reads
            // as false, so the round trip keeps the value.
            if (this.IsFullScreen)
            {
                d.Add(kMCWebClipFullScreenKey, this.IsFullScreen);
            }
            if (this.IsPrecomposed)
            {
                d.Add(kMCWebClipPrecomposedKey, this.IsPrecomposed);
            }
            // IsRemovable is always written, because its default on reload is true rather than
            // false.
            d.Add(kMCWebClipIsRemovableKey, this.IsRemovable);
            
            return d;
        }

        /// <summary>
        /// The image is encoded as a single-frame PNG. Any ImageSource that is not a BitmapSource
        /// yields null, and ToDictionary would then store null under the icon key.
        /// </summary>
        byte[] GetEncodedImageData(ImageSource image)
        {
            byte[] imageData = null;
            
            BitmapEncoder enc = new PngBitmapEncoder();                

            if (image is BitmapSource)
            {
                MemoryStream stream = new MemoryStream();
                enc.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                enc.Save(stream);
                
                // The stream is rewound after Save so that the reader copies the encoded bytes
                // from the start.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                imageData = new byte[stream.Length];               

                BinaryReader reader = new BinaryReader(stream);
                reader.Read(imageData, 0, (int)stream.Length);
                reader.Close();
                stream.Close();
            }

            return imageData;
        }

        public static ImageSource CreateImage(byte[] imageData)
        {            
            // Null input gives a null image, which lets callers pass an absent dictionary entry
            // straight through.
            if (imageData == null)
            {
                return null;
            }
            
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // The MemoryStream over the raw bytes becomes the image's source between BeginInit and
            // EndInit.
            image.StreamSource = new MemoryStream(imageData);
            image.CreateOptions = BitmapCreateOptions.None;
            image.CacheOption = BitmapCacheOption.Default;
            image.EndInit();
            
            return image;
        }

        /// <summary>
        /// A label is valid when it is non-null and non-empty. On success "Label" is removed from
        /// InvalidPropertyNames. On failure it is added only if it is not already there, so the
        /// entry never appears twice. The ref value is never changed.
        /// </summary>
        bool ValidateLabel(ref string value)
        {
            bool valid = false;
            if (value != null && value.Length > 0)
            {
                // remove warning            
                InvalidPropertyNames.Remove("Label");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("Label"))
                {
                    InvalidPropertyNames.Add("Label");
                }                
            }

            return valid;
        }

        bool ValidateURL(ref string value)
        {
            bool valid = false;
            try
            {
                // The Uri constructor throws on null, empty or relative strings such as
                // "example.com", and the catch below treats every exception as invalid.
                Uri validated = new Uri(value);
                string scheme = validated.Scheme;
                if (scheme != null && scheme.Length > 0 && 
                    (scheme.Equals("https") || scheme.Equals("http") || scheme.Equals("tel") || scheme.Equals("facetime")))
                {
                    // remove warning
                    InvalidPropertyNames.Remove("URL");
                    valid = true;
                }
                else
                {
                    if (!InvalidPropertyNames.Contains("URL"))
                    {
                        InvalidPropertyNames.Add("URL");
                    }
                }
            }
            catch (Exception)
            {
                if (!InvalidPropertyNames.Contains("URL"))
                {
                    InvalidPropertyNames.Add("URL");
                }            
            }

            return valid;
        }
    }
}
