// Stand-in for the Axiom 3-D engine: an image read from a file, decoded by StbImageSharp.
using System.IO;
using Axiom.Core;
using StbImageSharp;

namespace Axiom.Media
{
    /// <summary>
    /// A decoded image: its pixel bytes row by row, its size and its bits per pixel.
    /// </summary>
    public class Image
    {
        private byte[] data;
        private int width;
        private int height;
        private int bitsPerPixel;

        /// <summary>Loads the named file found through the resource folders.</summary>
        public static Image FromFile(string fileName)
        {
            using (Stream stream = ResourceManager.FindCommonResourceData(fileName))
            {
                ImageResult result = ImageResult.FromStream(stream, ColorComponents.Default);
                Image image = new Image();
                image.data = result.Data;
                image.width = result.Width;
                image.height = result.Height;
                image.bitsPerPixel = 8 * (int)result.SourceComp;
                return image;
            }
        }

        public byte[] Data { get { return data; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public int BitsPerPixel { get { return bitsPerPixel; } }
    }
}
