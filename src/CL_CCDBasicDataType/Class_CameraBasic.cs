/*
 * Holds the host's two hard-trigger hooks, one returning a processing mode at start and one
 * receiving a mode at finish, and records each connected camera's serial number and model name.
 */
using System;

namespace CL_CCDBasicDataType
{
    /// <summary>
    /// 相机模块基类：宿主设置的硬触发回调
    /// </summary>
    public class Class_CameraBasic
    {
        public Func<int> externTrigerStartDelegate;//硬触发开始，返回处理模式
        public Action<int> externTrigerFinishDelegate;//硬触发完成，传回处理模式
    }

    /// <summary>
    /// 一台连接的相机
    /// </summary>
    public class Class_Camera
    {
        public string m_chSerialNumber;
        public string m_chModelName;

        public Class_Camera(string serialNumber, string modelName)
        {
            m_chSerialNumber = serialNumber;
            m_chModelName = modelName;
        }
    }
}
