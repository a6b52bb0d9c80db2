// Stand-in for Hikvision's camera SDK MvCamCtrl.NET: the members the module calls, simulating GigE cameras.
// The connected cameras are listed in the text file named by the variable MVCAM_DEVICES, one a line:
// serial,model,manufacturer,picture (an 8-bit binary PGM file, or WIDTHxHEIGHT for a gray pattern).
// As the driver does, each frame goes to the callback in one buffer that the next frame overwrites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    /// <summary>
    /// Stands in for the camera SDK without hardware: enumeration reads cameras from the list file
    /// named by MVCAM_DEVICES, and opening a camera loads its picture from a PGM file or draws a
    /// WIDTHxHEIGHT gradient. Once grabbing starts, a background thread copies each frame into one
    /// reused unmanaged buffer and hands it to the registered callback. With trigger mode on, a
    /// frame comes only after TriggerLine0 pulses the camera; with it off, a frame comes about
    /// every 30 ms. The node dictionaries hold the parameter values read and written through the
    /// Get/Set methods.
    /// </summary>
    public class MyCamera
    {
        #region 常量 结构
        public const int MV_OK = 0;
        public const uint MV_GIGE_DEVICE = 1;
        const int MV_E_PARAMETER = unchecked((int)0x80000004);
        const int MV_E_CALLORDER = unchecked((int)0x80000003);
        const int MV_E_RESOURCE = unchecked((int)0x80000006);
        const int GIGE_INFO_SIZE = 96;

        public enum MV_CAM_TRIGGER_MODE { MV_TRIGGER_MODE_OFF = 0, MV_TRIGGER_MODE_ON = 1 }
        public enum MV_CAM_TRIGGER_SOURCE { MV_TRIGGER_SOURCE_LINE0 = 0 }
        public enum MV_CAM_ACQUISITION_MODE { MV_ACQUISITION_SINGLE_FRAME = 0, MV_ACQUISITION_CONTINUOUS = 2 }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;

            [StructLayout(LayoutKind.Sequential)]
            public struct SPECIAL_INFO
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = GIGE_INFO_SIZE)]
                public byte[] stGigEInfo;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chModelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chSerialNumber;
        }

        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
        }

        public struct MVCC_INTVALUE
        {
            public uint nCurValue;
        }

        public struct MVCC_FLOATVALUE
        {
            public float fCurValue;
        }

        public struct MVCC_ENUMVALUE
        {
            public uint nCurValue;
        }

        public delegate void cbOutputExdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);
        #endregion

        #region 枚举
        static readonly Dictionary<string, string[]> s_Devices = new Dictionary<string, string[]>();//SN -> 列表行
        static readonly Dictionary<string, MyCamera> s_Opened = new Dictionary<string, MyCamera>();

        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            stDevList.nDeviceNum = 0;
            stDevList.pDeviceInfo = new IntPtr[256];
            string path = Environment.GetEnvironmentVariable("MVCAM_DEVICES");
            if (string.IsNullOrEmpty(path) || (nTLayerType & MV_GIGE_DEVICE) == 0)
                return MV_OK;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return MV_E_RESOURCE;
            }
            lock (s_Devices)
            {
                foreach (string line in lines)
                {
                    string[] fields = line.Split(',');
                    if (fields.Length < 4)
                        continue;
                    fields[3] = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), fields[3].Trim());
                    s_Devices[fields[0].Trim()] = fields;
                    MV_GIGE_DEVICE_INFO gigeInfo = new MV_GIGE_DEVICE_INFO { chSerialNumber = fields[0].Trim(), chModelName = fields[1].Trim(), chManufacturerName = fields[2].Trim() };
                    MV_CC_DEVICE_INFO device = new MV_CC_DEVICE_INFO { nTLayerType = MV_GIGE_DEVICE };
                    device.SpecialInfo.stGigEInfo = new byte[GIGE_INFO_SIZE];
                    IntPtr pInfo = Marshal.AllocHGlobal(GIGE_INFO_SIZE);
                    Marshal.StructureToPtr(gigeInfo, pInfo, false);
                    Marshal.Copy(pInfo, device.SpecialInfo.stGigEInfo, 0, GIGE_INFO_SIZE);
                    Marshal.FreeHGlobal(pInfo);
                    stDevList.pDeviceInfo[stDevList.nDeviceNum] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                    Marshal.StructureToPtr(device, stDevList.pDeviceInfo[stDevList.nDeviceNum++], false);
                }
            }
            return MV_OK;
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// 外部传感器：给该SN相机的Line0一个脉冲
        /// </summary>
        public static void TriggerLine0(string serialNumber)
        {
            MyCamera camera;
            lock (s_Opened)
                s_Opened.TryGetValue(serialNumber, out camera);
            if (camera != null && camera.m_Enum["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON && camera.m_Enum["TriggerSource"] == (uint)MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0)
                camera.m_Pulse.Set();
        }
        #endregion

        #region 设备
        string m_SerialNumber;
        bool m_Opened;
        byte[] m_Picture;
        IntPtr m_Buffer;//驱动帧缓冲区，每帧复用
        int m_Width, m_Height;
        readonly Dictionary<string, float> m_Float = new Dictionary<string, float> { { "ExposureTime", 5000f }, { "Gamma", 1f } };
        readonly Dictionary<string, uint> m_Int = new Dictionary<string, uint> { { "Sharpness", 0 }, { "GevSCPSPacketSize", 576 } };
        readonly Dictionary<string, bool> m_Bool = new Dictionary<string, bool> { { "ReverseX", false }, { "ReverseY", false }, { "GammaEnable", false }, { "SharpnessEnable", false } };
        readonly Dictionary<string, uint> m_Enum = new Dictionary<string, uint> { { "TriggerMode", 0 }, { "TriggerSource", 0 }, { "TriggerActivation", 0 }, { "AcquisitionMode", (uint)MV_CAM_ACQUISITION_MODE.MV_ACQUISITION_CONTINUOUS } };
        cbOutputExdelegate m_Callback;
        IntPtr m_User;
        Thread m_Thread;
        volatile bool m_Grabbing, m_Stopped;
        int m_FramesLeft;//单帧模式剩余帧数，-1 连续
        readonly AutoResetEvent m_Pulse = new AutoResetEvent(false);

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            m_SerialNumber = ((MV_GIGE_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stGigEInfo, typeof(MV_GIGE_DEVICE_INFO))).chSerialNumber;
            lock (s_Devices)
                return s_Devices.ContainsKey(m_SerialNumber) ? MV_OK : MV_E_PARAMETER;
        }

        public int MV_CC_OpenDevice_NET()
        {
            string picture;
            lock (s_Devices)
                picture = s_Devices[m_SerialNumber][3];
            string[] size = Path.GetFileName(picture).Split('x');
            int width, height;
            if (size.Length == 2 && int.TryParse(size[0], out width) && int.TryParse(size[1], out height))
            {
                m_Width = width;
                m_Height = height;
                m_Picture = new byte[width * height];
                for (int i = 0; i < m_Picture.Length; i++)
                    m_Picture[i] = (byte)(i % width + i / width);
            }
            else if (!ReadPgm(picture))
                return MV_E_RESOURCE;
            m_Buffer = Marshal.AllocHGlobal(m_Picture.Length);
            m_Opened = true;
            lock (s_Opened)
                s_Opened[m_SerialNumber] = this;
            return MV_OK;
        }

        // 8位二进制PGM(P5)
        bool ReadPgm(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                int pos = 0;
                int[] header = new int[4];
                for (int n = 0; n < 4; n++)
                {
                    while (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#')
                        pos = data[pos] == '#' ? Array.IndexOf(data, (byte)'\n', pos) : pos + 1;
                    int start = pos;
                    while (!char.IsWhiteSpace((char)data[pos]))
                        pos++;
                    string token = System.Text.Encoding.ASCII.GetString(data, start, pos - start);
                    header[n] = n == 0 ? (token == "P5" ? 0 : -1) : int.Parse(token);
                }
                if (header[0] != 0 || header[3] > 255)
                    return false;
                m_Width = header[1];
                m_Height = header[2];
                m_Picture = new byte[m_Width * m_Height];
                Array.Copy(data, pos + 1, m_Picture, 0, m_Picture.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// In this stub the value is a fixed 1500 once the device is open, while the SDK reports
        /// the packet size it finds for the connected camera.
        /// </summary>
        public int MV_CC_GetOptimalPacketSize_NET()
        {
            return m_Opened ? 1500 : MV_E_CALLORDER;
        }

        public int MV_CC_RegisterImageCallBackEx_NET(cbOutputExdelegate cbOutput, IntPtr pUser)
        {
            m_Callback = cbOutput;
            m_User = pUser;
            return MV_OK;
        }

        public int MV_CC_StartGrabbing_NET()
        {
            if (!m_Opened || m_Grabbing)
                return MV_E_CALLORDER;
            m_Pulse.Reset();
            StartAcquisition();
            m_Grabbing = true;
            m_Thread = new Thread(Grab) { IsBackground = true };
            m_Thread.Start();
            return MV_OK;
        }

        public int MV_CC_StopGrabbing_NET()
        {
            if (!m_Grabbing)
                return MV_E_CALLORDER;
            m_Grabbing = false;
            m_Thread.Join();
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            if (m_Grabbing)
                MV_CC_StopGrabbing_NET();
            m_Opened = false;
            lock (s_Opened)
                s_Opened.Remove(m_SerialNumber);
            return MV_OK;
        }

        public int MV_CC_DestroyDevice_NET()
        {
            m_Picture = null;
            Marshal.FreeHGlobal(m_Buffer);
            m_Buffer = IntPtr.Zero;
            return MV_OK;
        }
        #endregion

        #region 节点
        // 读写节点：设备未打开、名称未知或类型不对时返回错误码
        int Node<T>(Dictionary<string, T> nodes, string strKey, ref T value, bool set)
        {
            lock (nodes)
            {
                if (!m_Opened)
                    return MV_E_CALLORDER;
                if (!nodes.ContainsKey(strKey))
                    return MV_E_PARAMETER;
                if (set)
                    nodes[strKey] = value;
                else
                    value = nodes[strKey];
                return MV_OK;
            }
        }

        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE pstValue)
        {
            return Node(m_Float, strKey, ref pstValue.fCurValue, false);
        }

        public int MV_CC_SetFloatValue_NET(string strKey, float fValue)
        {
            return Node(m_Float, strKey, ref fValue, true);
        }

        public int MV_CC_GetIntValue_NET(string strKey, ref MVCC_INTVALUE pstValue)
        {
            return Node(m_Int, strKey, ref pstValue.nCurValue, false);
        }

        public int MV_CC_SetIntValue_NET(string strKey, uint nValue)
        {
            return Node(m_Int, strKey, ref nValue, true);
        }

        public int MV_CC_GetBoolValue_NET(string strKey, ref bool pbValue)
        {
            return Node(m_Bool, strKey, ref pbValue, false);
        }

        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue)
        {
            return Node(m_Bool, strKey, ref bValue, true);
        }

        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE pstValue)
        {
            return Node(m_Enum, strKey, ref pstValue.nCurValue, false);
        }

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue)
        {
            return Node(m_Enum, strKey, ref nValue, true);
        }

        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            if (!m_Opened)
                return MV_E_CALLORDER;
            if (strKey == "AcquisitionStart")
                StartAcquisition();
            else if (strKey == "AcquisitionStop")
                m_Stopped = true;
            else
                return MV_E_PARAMETER;
            return MV_OK;
        }
        #endregion

        #region 取流
        void StartAcquisition()
        {
            lock (m_Enum)
                m_FramesLeft = m_Enum["AcquisitionMode"] == (uint)MV_CAM_ACQUISITION_MODE.MV_ACQUISITION_SINGLE_FRAME ? 1 : -1;
            m_Stopped = false;
        }

        /// <summary>
        /// Only ReverseX and ReverseY change the pixels here; ExposureTime, Gamma, Sharpness and
        /// the other stored nodes are kept but never alter a frame, unlike a real camera, whose
        /// picture changes with them.
        /// </summary>
        void Grab()
        {
            while (m_Grabbing)
            {
                if (m_Enum["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON)
                {
                    if (!m_Pulse.WaitOne(20))
                        continue;
                }
                else
                    Thread.Sleep(30);
                lock (m_Enum)
                {
                    if (!m_Grabbing || m_Stopped || m_FramesLeft == 0)
                        continue;
                    if (m_FramesLeft > 0)
                        m_FramesLeft--;
                }
                byte[] frame = new byte[m_Picture.Length];
                bool reverseX = m_Bool["ReverseX"], reverseY = m_Bool["ReverseY"];
                for (int y = 0; y < m_Height; y++)
                    for (int x = 0; x < m_Width; x++)
                        frame[y * m_Width + x] = m_Picture[(reverseY ? m_Height - 1 - y : y) * m_Width + (reverseX ? m_Width - 1 - x : x)];
                MV_FRAME_OUT_INFO_EX frameInfo = new MV_FRAME_OUT_INFO_EX { nWidth = (ushort)m_Width, nHeight = (ushort)m_Height };
                Marshal.Copy(frame, 0, m_Buffer, frame.Length);
                m_Callback(m_Buffer, ref frameInfo, m_User);
            }
        }
        #endregion
    }
}
