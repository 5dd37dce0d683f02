/*
 * Stand-in for Unity's textures, sprites and image decoding. LoadImage takes a PNG's size from its
 * header; no pixels are kept, since nothing here draws.
 */
namespace UnityEngine
{
    public class Texture2D
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>False for anything but a PNG; the texture then keeps its size.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // The signature, then the IHDR chunk's length and name, then width and height.
            if (data == null || data.Length < 24 || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }
            for (var i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                {
                    return false;
                }
            }
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] data, int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
    }

    public class Sprite
    {
        public Texture2D texture { get; private set; }

        /// <summary>Nothing is drawn here, so the rect and pivot are not kept.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x;
        public float y;
        public float width;
        public float height;
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float x;
        public float y;
    }
}
