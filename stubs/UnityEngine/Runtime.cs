// Stand-in for Unity's runtime services: Debug, Application, Time, Screen, Input, WWW, Texture2D, Sprite.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English,
        French,
        German,
        Italian,
        Spanish,
        Unknown
    }

    public enum RuntimePlatform
    {
        LinuxPlayer
    }

    public enum TextureFormat
    {
        RGB24
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Write(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            // Adds a "Warning: " prefix and writes through Log. Unity instead records the message
            // with a warning log type and no added text, as LogError does for errors.
            Log("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Log("Error: " + message);
        }
    }

    public static class Application
    {
        public static SystemLanguage systemLanguage
        {
            get { return Engine.SystemLanguage; }
        }

        public static string persistentDataPath
        {
            get { return Engine.PersistentDataPath; }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer, whatever system the host runs on. Unity reports the platform
            // actually running.
            get { return RuntimePlatform.LinuxPlayer; }
        }
    }

    public static class Time
    {
        public static float realtimeSinceStartup
        {
            get { return Engine.clock.ElapsedMilliseconds / 1000f; }
        }
    }

    public static class Screen
    {
        public static int width
        {
            // Fixed at 1920 by 1080. Unity gives the current size of the game window or screen.
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Engine.mousePosition; }
        }
    }

    // file:// URLs only, read at once.
    public class WWW
    {
        public readonly string url;
        public readonly byte[] bytes;
        public readonly string error;
        public readonly bool isDone = true;

        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (!url.StartsWith("file://"))
                    throw new NotSupportedException("only file:// URLs");
                bytes = File.ReadAllBytes(url.Substring("file://".Length));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    public class Sprite : Object
    {
        // Host side: Unity makes sprites from assets; the host makes named placeholders.
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    // Real pixels, row 0 at the bottom as in Unity.
    public class Texture2D : Object
    {
        private Color32[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The format, mipChain and linear arguments are ignored: pixels are always stored as
            // Color32, and Apply does nothing. Unity honours these arguments and uploads pixels to
            // the GPU on Apply.
            Resize(width, height);
        }

        public Color[] GetPixels()
        {
            return pixels.Select(p => (Color)p).ToArray();
        }

        public void SetPixels(Color[] colors)
        {
            pixels = colors.Select(c => (Color32)c).ToArray();
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        public void Apply()
        {
        }

        // The screen is blank: white pixels where the source lies on it.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, tx = destX + x, ty = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < Screen.width && sy < Screen.height && tx < width && ty < height)
                        pixels[ty * width + tx] = new Color32(255, 255, 255, 255);
                }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (MemoryStream ms = new MemoryStream())
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                byte[] raw = new byte[data.Stride * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color32 p = pixels[(height - 1 - y) * width + x];
                        int i = y * data.Stride + x * 3;
                        raw[i] = p.b;
                        raw[i + 1] = p.g;
                        raw[i + 2] = p.r;
                    }
                Marshal.Copy(raw, 0, data.Scan0, raw.Length);
                bmp.UnlockBits(data);
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bmp.Save(ms, ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid), parameters);
                return ms.ToArray();
            }
        }
    }
}
