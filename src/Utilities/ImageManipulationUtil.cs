using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace DrameNex.Utilities
{
    public static class ImageManipulationUtil
    {
        private const int AvatarSize = 300;

        /// <summary>
        /// Crops the photo to its centre square, shrinks it to at most AvatarSize pixels a side and
        /// returns it as JPEG bytes; the picked file is left as it is.
        /// </summary>
        public static Task<byte[]> ResizeAndCropPhoto(MediaFile file)
        {
            return Task.Run(() =>
            {
                using (var input = file.GetStream())
                using (var original = SKBitmap.Decode(input))
                {
                    var side = Math.Min(original.Width, original.Height);
                    var square = new SKRectI((original.Width - side) / 2, (original.Height - side) / 2,
                                             (original.Width + side) / 2, (original.Height + side) / 2);
                    var size = Math.Min(side, AvatarSize);
                    using (var cropped = new SKBitmap())
                    {
                        original.ExtractSubset(cropped, square);
                        using (var resized = cropped.Resize(new SKImageInfo(size, size), SKFilterQuality.High))
                        using (var image = SKImage.FromBitmap(resized))
                        using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                            return data.ToArray();
                    }
                }
            });
        }
    }
}
