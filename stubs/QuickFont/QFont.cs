// Stand-in for the QuickFont library, which no package registry serves: only the members that the
// game calls. StbTrueTypeSharp bakes the TTF file's printable ASCII glyphs into one GL texture,
// and Print draws them as textured quads in the current GL transform.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using StbTrueTypeSharp;

namespace QuickFont
{
    public class QFontRenderOptions
    {
        public Color Colour = Color.White;
    }

    public class QFont
    {
        const int first = 32, count = 95, side = 512;

        readonly StbTrueType.stbtt_bakedchar[] chars = new StbTrueType.stbtt_bakedchar[count];
        readonly float size, baseline;
        readonly int texture = GL.GenTexture();
        internal readonly Stack<QFontRenderOptions> options = new Stack<QFontRenderOptions>(new[] { new QFontRenderOptions() });

        /// <summary>Loads a TTF file; size is the line height in pixels.</summary>
        public unsafe QFont(string path, float size)
        {
            this.size = size;
            byte[] ttf = File.ReadAllBytes(path);
            byte[] pixels = new byte[side * side];
            StbTrueType.stbtt_BakeFontBitmap(ttf, 0, size, pixels, side, side, first, count, chars);

            int ascent, descent, lineGap;
            using (StbTrueType.stbtt_fontinfo info = StbTrueType.CreateFont(ttf, 0))
                StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);
            baseline = size * ascent / (ascent - descent);

            GL.BindTexture(TextureTarget.Texture2D, texture);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Alpha, side, side, 0, PixelFormat.Alpha, PixelType.UnsignedByte, pixels);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
        }

        public SizeF Measure(string text)
        {
            float width = 0;
            foreach (char c in text)
                width += chars[c - first].xadvance;
            return new SizeF(width, size);
        }

        public void PushOptions(QFontRenderOptions options)
        {
            this.options.Push(options);
        }

        public void PopOptions()
        {
            options.Pop();
        }

        /// <summary>
        /// Only saves the enable and current-colour state and turns on texturing and blending;
        /// QuickFont's own Begin also sets up an orthographic projection that matches the viewport,
        /// which this stub leaves out.
        /// </summary>
        public static void Begin()
        {
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
            GL.Enable(EnableCap.Texture2D);
            GL.Enable(EnableCap.Blend);
        }

        public static void End()
        {
            GL.PopAttrib();
        }

        /// <summary>Prints text with its top-left corner at position.</summary>
        public void Print(string text, Vector2 position)
        {
            GL.BindTexture(TextureTarget.Texture2D, texture);
            GL.Color4(options.Peek().Colour);
            GL.Begin(PrimitiveType.Quads);
            float x = position.X, y = position.Y + baseline;
            foreach (char c in text)
            {
                StbTrueType.stbtt_bakedchar g = chars[c - first];
                float left = x + g.xoff, top = y + g.yoff, right = left + g.x1 - g.x0, bottom = top + g.y1 - g.y0;
                GL.TexCoord2(g.x0 / (float)side, g.y0 / (float)side); GL.Vertex2(left, top);
                GL.TexCoord2(g.x1 / (float)side, g.y0 / (float)side); GL.Vertex2(right, top);
                GL.TexCoord2(g.x1 / (float)side, g.y1 / (float)side); GL.Vertex2(right, bottom);
                GL.TexCoord2(g.x0 / (float)side, g.y1 / (float)side); GL.Vertex2(left, bottom);
                x += g.xadvance;
            }
            GL.End();
        }
    }
}

namespace QuickFont.Configuration
{
}
