// Stand-in for Emgu.CV: only the members the module, the example and the tests use, for 8-bit gray pictures.
// As in Emgu.CV, Image wraps the buffer at scan0 without copying it; Mat.Clone copies the pixels.
using System;
using System.Runtime.InteropServices;

namespace Emgu.CV.Structure
{
    public struct Gray
    {
    }
}

namespace Emgu.CV
{
    public class Image<TColor, TDepth>
    {
        public Mat Mat { get; private set; }

        public Image(int width, int height, int stride, IntPtr scan0)
        {
            Mat = new Mat(width, height, stride, scan0);
        }
    }

    public class Mat : IDisposable
    {
        byte[] m_Data;//自有像素（Clone）
        IntPtr m_Scan0;//或包装的缓冲区
        int m_Stride;

        public int Width { get; private set; }
        public int Height { get; private set; }

        internal Mat(int width, int height, int stride, IntPtr scan0)
        {
            Width = width;
            Height = height;
            m_Stride = stride;
            m_Scan0 = scan0;
        }

        public byte[] GetRawData()
        {
            if (m_Data != null)
                return (byte[])m_Data.Clone();
            byte[] data = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
                Marshal.Copy(m_Scan0 + y * m_Stride, data, y * Width, Width);
            return data;
        }

        public Mat Clone()
        {
            return new Mat(Width, Height, 0, IntPtr.Zero) { m_Data = GetRawData() };
        }

        public void Dispose()
        {
            // Dispose frees nothing here; in Emgu.CV it releases the native matrix.
            m_Data = null;
            m_Scan0 = IntPtr.Zero;
        }
    }
}
