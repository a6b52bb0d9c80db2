// Stand-in for Emgu.CV: only the members the module, the example and the tests use, for 8-bit gray pictures.
// Unlike Emgu.CV, Image copies the pixels out of scan0, since the camera SDK reuses its buffer after the callback.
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
            byte[] data = new byte[width * height];
            for (int y = 0; y < height; y++)
                Marshal.Copy(scan0 + y * stride, data, y * width, width);
            Mat = new Mat(width, height, data);
        }
    }

    public class Mat : IDisposable
    {
        byte[] m_Data;

        public int Width { get; private set; }
        public int Height { get; private set; }

        internal Mat(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            m_Data = data;
        }

        public byte[] GetRawData()
        {
            return m_Data;
        }

        public void Dispose()
        {
            m_Data = null;
        }
    }
}
