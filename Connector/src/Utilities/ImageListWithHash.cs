/*
 * Keeps a list of bitmaps without duplicates, keyed by an MD5 hash of their pixel bytes, and hands
 * back each image's index in that list. A bitmap whose pixels match one already added returns the
 * existing index instead of growing the list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

namespace Utilities
{
   public  class ImageListWithHash
    {
        public List<BitmapSource> Images
        {
            get
            {
                
                return _images;
            }
        }

        List<BitmapSource> _images = new List<BitmapSource>();
        Dictionary<string, int> _hashes = new Dictionary<string, int>();
        MD5 _md5 = MD5.Create();
        /// <summary>
        /// Stays -1 unless a default icon was given to the constructor.
        /// </summary>
        int _defaultIndex = -1;

       public  ImageListWithHash()
        {
        }

        public ImageListWithHash(BitmapSource defaultIcon):this()
        {
            _defaultIndex = AddImage(defaultIcon);
        }

        public int AddImage(BitmapSource icon)
        {
            // A null icon maps to the default index, which is -1 when no default was given.
            if(icon == null) return _defaultIndex;
            
            int index;
            
            var hash = GetHash(icon);
            // Only a new hash appends; its index is the list position just used.
            if (!_hashes.TryGetValue(hash, out index))
            {
                _images.Add(icon);
                index = _images.Count - 1;
                _hashes[hash] = index;
                Trace.WriteLine(index, "Images count");

            }
            return index;
        }
          
        private string GetHash(BitmapSource icon)
        {
            // Of the pixels, so that the same picture loaded twice is kept once.
            int stride = (icon.PixelWidth * icon.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * icon.PixelHeight];
            icon.CopyPixels(pixels, stride, 0);
            return System.BitConverter.ToString(_md5.ComputeHash(pixels));
            
        }
        


      
        
        public void Dispose()
        {
          
        }

       /// <summary>
       /// A null result from IconGetter falls back to the default index.
       /// </summary>
       public int AddImage(string fullName)
        {
            var icon = IconGetter.GetIcon(fullName);
            return  AddImage(icon);
        }

      
    }
}
