// Stand-in for TextureScale, the Unity wiki script: resizes a texture in place with bilinear filtering.
using System;
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int width = tex.width;
        int height = tex.height;
        Color[] target = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            // The source point this target pixel samples, and the four pixels around it.
            float sy = (float)y * height / newHeight;
            int y0 = (int)sy;
            int y1 = Math.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = (float)x * width / newWidth;
                int x0 = (int)sx;
                int x1 = Math.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
                target[y * newWidth + x] = Color.Lerp(bottom, top, sy - y0);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(target);
        tex.Apply();
    }
}
