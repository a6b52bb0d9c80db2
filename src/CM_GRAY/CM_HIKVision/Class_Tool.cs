/*
 * Finds the GigE cameras on the network, opens and configures the ones listed in Class_Par, and
 * then delivers their 8-bit gray frames as Emgu CV Mats. InitCCD runs first: it enumerates
 * devices, can let the user pick cameras, counts matches, sizes listCamera and calls OpenCCD for
 * each camera it keeps. OpenCCD creates the device, applies packet size, trigger mode, mirroring
 * and acquisition mode, registers ImageCallBack and starts grabbing. Each callback clones a frame
 * into its camera's slot and signals an event that GetMat waits on in free-run mode; in
 * hardware-trigger mode the callback also runs the processing pipeline itself. The remaining
 * methods read or write single camera nodes by configuration index and record failures in
 * m_ErrMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Emgu.CV;
using Emgu.CV.Structure;
using FormTextShow;
using CL_CCDBasicDataType;
using CL_LogNote;
using MvCamCtrl.NET;


namespace CM_HIKVision
{
    /// <summary>
    /// One shared instance (see Instance) holds every opened camera, so all callers use the same
    /// listCamera slots and configuration indexes.
    /// </summary>
    public class Class_Tool: Class_CameraBasic
    {
        #region 字段属性
        /// <summary>
        /// Created on first read of Instance and kept for the life of the process.
        /// </summary>
        static Class_Tool _instance;

        /// <summary>
        /// Returns the shared tool, building it on first access.
        /// </summary>
        public static Class_Tool Instance
        {
            get
            {
               
                if (_instance == null) _instance = new Class_Tool();
                return _instance;

            }
        }

        /// <summary>
        /// Holds the text of the latest failure only; each failing call overwrites it and
        /// successful calls leave the old text in place.
        /// </summary>
        public string m_ErrMessage { get; private set; }//操作过程出葬的错误消息说明

        #region   CCD

        #region 相机参数

       
        #endregion

        #endregion

       
        #region 相机参数
        /// <summary>
        /// Per-camera state kept in listCamera; because this is a struct, members are assigned
        /// through listCamera[i] directly, and copying an element to a local first would only
        /// change the copy.
        /// </summary>
        public struct CAMERA
        {
            public MyCamera Camera;
            public uint m_nBufSizeForSaveImage;
            public Byte[] m_pBufForSaveImage;

            public IntPtr pBufForDriver;

            public MyCamera.MV_FRAME_OUT_INFO_EX FrameInfo;
           
            public byte[] m_bBufForDriver;
            public MyCamera.cbOutputExdelegate cbImage;
            public System.Threading.ManualResetEvent GetMatManualResetEvent;
            public Emgu.CV.Mat mat;
            public MyCamera.MV_CC_DEVICE_INFO Device;//打开的设备
        }
        /// <summary>
        /// Indexed by configuration index in Class_Par.m_ListPar, not by enumeration order, and
        /// created in InitCCD with one slot per configured entry.
        /// </summary>
        CAMERA[] listCamera;
        List<Image<Gray, byte>> m_listOutImg = new List<Image<Gray, byte>>();
        #endregion

        #region 相机获取数据

        /// <summary>
        /// Filled by the SDK enumeration in InitCCD; nDeviceNum and pDeviceInfo are read by every
        /// device loop in this class.
        /// </summary>
        MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList;//连接的相机数量
        /// <summary>
        /// Gets one entry per GigE device found, with serial and model, and is handed to the
        /// selection dialog in SetOpenCCD.
        /// </summary>
        public List<Class_Camera> m_ListClass_Camera = new List<Class_Camera>();//获取的相机SN列表
        #endregion

        #endregion

        #region 方法
        public Class_Tool()
        {

        }

        /// <summary>
        /// Must run before any other camera call, since it creates listCamera; returns true only
        /// when every camera it tried to open opened, and false on enumeration failure or any
        /// exception.
        /// </summary>
        public bool InitCCD()
        {//通过SN识别相机并打开相机
            try
            {
                Class_Par.LoadPar();
                #region 相机初始化
                System.GC.Collect();
                // Only the GigE transport layer is enumerated, so other camera types never appear
                // in the list.
                int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE, ref m_pDeviceList);
                
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "Enumerate devices fail!无相机连接" + nRet.ToString();
                    Class_Note.Instance.ShowNote(m_ErrMessage);
                    return false;
                }
                // Runs before the counting and opening passes because its dialog is modal, so
                // anything chosen there is settled before those loops read Class_Par.
                SetOpenCCD(m_pDeviceList);   // 获取SN数据
                // Reset so that calling InitCCD again counts from zero instead of adding to the
                // last run.
                Class_Par.CCDCount = 0;
                for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
                {
                    // The SDK returns device descriptors as native pointers, so each one is
                    // marshalled into a managed struct before its fields can be read.
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

                        Class_Note.Instance.ShowNote(gigeInfo.chModelName);
                        Class_Note.Instance.ShowNote( gigeInfo.chSerialNumber);
                        Class_Note.Instance.ShowNote(gigeInfo.chManufacturerName);
                        // With serial checking on, a device counts only if its serial exactly
                        // equals the serial of some configured entry; with it off, every GigE
                        // device counts.
                        if (Class_Par.m_UsingCheckchSerialNumber )
                        {
                            for (int g = 0; g < Class_Par.m_ListPar.Count; g++) 
                            {
                                if (gigeInfo.chSerialNumber == Class_Par.m_ListPar[g].m_chSerialNumber)
                                {
                                    Class_Note.Instance.ShowNote("识别OK" + gigeInfo.chSerialNumber + "   " + Class_Par.m_ListPar[g].m_chSerialNumber);
                                    Class_Par.CCDCount++;
                                    break;
                                }
                            } 
                        }
                        else
                        {
                            Class_Note.Instance.ShowNote("++");
                            Class_Par.CCDCount++;
                        }
                       
                    }
                  

                }
                Class_Note.Instance.ShowNote("相机数量" + Class_Par.CCDCount.ToString());
                // Sized by the number of configured entries, not by how many devices were found:
                // for example, three configured entries and one device still give three slots, two
                // of which stay empty.
                listCamera = new CAMERA[Class_Par.m_ListPar.Count];


                #endregion



                #region 相机SN打开
                // Starts true and is ANDed with each OpenCCD result, so one failed camera makes
                // the whole call return false.
                bool bOpen = true;//每个相机都打开成功

                for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
                {
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

                        if (Class_Par.m_UsingCheckchSerialNumber)
                        {

                            // A return of -1 means the serial is not in the configuration, and
                            // that device is skipped without counting as a failure.
                            int Index = Class_Par.SnGetCCDIndex(gigeInfo.chSerialNumber);
                            if (Index == -1)//打开SN序列号的相机
                                continue;
                            else
                            {
                                // The non-short-circuit &= still calls OpenCCD for the later
                                // cameras after an earlier failure, so every camera gets an open
                                // attempt.
                                bOpen &= OpenCCD(Index, device);
                            }
                        }
                        else if (i < Class_Par.m_ListPar.Count)//多出的相机不用
                        {
                            // Without serial checking, the enumeration position is the
                            // configuration index; a device at position 3 with only three entries
                            // (0 to 2) is left unopened.
                            bOpen &= OpenCCD(i, device);
                        }
                    }


                   
                }

                #endregion



                return bOpen;

            }
            catch (Exception ex)
            {
                // Any exception, for example from the marshalling or from Class_Par.LoadPar, ends
                // up here and the method returns false.
                m_ErrMessage = "OpenCCD" + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Records serial and model of every GigE device, then opens the selection dialog only when
        /// serial checking is on and more devices were found than there are configured entries,
        /// e.g. four devices for two entries.
        /// </summary>
        private void SetOpenCCD(MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList)
        {
            for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
            {
                MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {

                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    m_ListClass_Camera.Add(new Class_Camera(gigeInfo.chSerialNumber, gigeInfo.chModelName));//获取设备
                    
                }


            }

            if (Class_Par.m_UsingCheckchSerialNumber)//多设备展示选择
            {
                if (m_pDeviceList.nDeviceNum > Class_Par.m_ListPar.Count)
                {
                    Class_Par.m_UsingCheckchSerialNumber = true;
                    Form_SelectCCD form_SelectCCD = new Form_SelectCCD(this.m_ListClass_Camera);
                    // ShowDialog blocks the calling thread until the user closes the form.
                    form_SelectCCD.ShowDialog();//阻塞玩以后读取数据
                }

            }
        }

        /// <summary>
        /// Opens and configures the camera for configuration entry CCDIndex; any failing step
        /// returns false at once and the later steps are not run.
        /// </summary>
        private bool OpenCCD(int CCDIndex, MyCamera.MV_CC_DEVICE_INFO deveice)
        {//按照Index打开相机
            try
            {
                // Entries whose m_Open is false are skipped and reported as success, so a disabled
                // camera never lowers InitCCD's result.
                if (!Class_Par.m_ListPar[CCDIndex].m_Open)
                    return true;
                // m_hCamera is set equal to the configuration index, which is why
                // SetTiggerMode(bool, bool, int, int) can map an entry back to its listCamera
                // slot.
                Class_Par.m_ListPar[CCDIndex].m_hCamera = CCDIndex;
                listCamera[CCDIndex].Camera = new MyCamera();
                // The device descriptor is kept because SetAcquisitionMode(int) reads the
                // manufacturer name from it later.
                listCamera[CCDIndex].Device = deveice;

                listCamera[CCDIndex].FrameInfo = new MyCamera.MV_FRAME_OUT_INFO_EX();
                // Keeping the delegate in the slot keeps it referenced, so the garbage collector
                // doesn't reclaim it while native code still calls it.
                listCamera[CCDIndex].cbImage = new MyCamera.cbOutputExdelegate(ImageCallBack);
                // Starts unsignalled; ImageCallBack sets it and GetMat resets and waits on it.
                listCamera[CCDIndex].GetMatManualResetEvent = new System.Threading.ManualResetEvent(false);
                // Marked as in use before the device is created, and CloseCamera uses this flag to
                // pick which slots to shut down.
                Class_Par.m_ListPar[CCDIndex].m_Using = true;
                int nRet = listCamera[CCDIndex].Camera.MV_CC_CreateDevice_NET(ref deveice);
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "初始化相机异常---Create!" + nRet.ToString();
                    Class_Note.Instance.ShowNote(m_ErrMessage);
                    return false;
                }

                // Open device                
                nRet = listCamera[CCDIndex].Camera.MV_CC_OpenDevice_NET();
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "初始化相机异常---Open!" + nRet.ToString();
                    Class_Note.Instance.ShowNote(m_ErrMessage);
                    return false;
                }
                //（提高相机帧率 优化两个参数）
                int nPacketSize = listCamera[CCDIndex].Camera.MV_CC_GetOptimalPacketSize_NET();
                // A packet size of zero or less counts as failure and stops the open, just like a
                // failed set.
                if (nPacketSize > 0)
                {
                    nRet = listCamera[CCDIndex].Camera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                    if (nRet != MyCamera.MV_OK)
                    {
                        m_ErrMessage = "Warning: Set Packet Size failed {0:x8}" + nRet.ToString()+ "nPacketSize"+ nPacketSize.ToString();
                        Class_Note.Instance.ShowNote(m_ErrMessage);
                        return false;
                    }
                }
                else
                {
                    m_ErrMessage = "Warning: Get Packet Size failed {0:x8}" + nPacketSize.ToString();
                    Class_Note.Instance.ShowNote(m_ErrMessage);
                    return false;
                }
               


                //设置触发模式
               
                nRet = listCamera[CCDIndex].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)Class_Par.m_ListPar[CCDIndex].mV_CAM_TRIGGER_MODE);
                // Trigger-mode failures set m_ErrMessage but are not written to the note log,
                // unlike the create and open failures above.
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "设置触发模式异常!" + nRet.ToString();
                    return false;
                }
                //设置镜像
               
                if (!SetReverseX(Class_Par.m_ListPar[CCDIndex].m_hCamera, Class_Par.m_ListPar[CCDIndex].ResverseX ))
                {
                    // Mirroring failures are logged and tolerated, since a camera model may not
                    // have the node; opening goes on.
                    Class_Note.Instance.ShowNote("设置X反向失败 可能是该相机没有X镜像"); 
                }
                Class_Note.Instance.ShowNote("设置Y反向镜像");
                if (!SetReverseY(Class_Par.m_ListPar[CCDIndex].m_hCamera, Class_Par.m_ListPar[CCDIndex].ResverseY ))
                {
                    Class_Note.Instance.ShowNote("设置Y反向失败 可能是该相机没有Y镜像"); 
                }
                //设置触发模式
                nRet = listCamera[CCDIndex].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)Class_Par.m_ListPar[CCDIndex].mV_CAM_TRIGGER_MODE);
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "设置触发模式异常!" + nRet.ToString();
                    return false;
                }

                // Register image callback
                nRet = listCamera[CCDIndex].Camera.MV_CC_RegisterImageCallBackEx_NET(listCamera[CCDIndex].cbImage, (IntPtr)CCDIndex);
                // The configuration index travels as the callback's user pointer, so ImageCallBack
                // knows which slot a frame belongs to; for example index 2 is passed as (IntPtr)2
                // and read back as listCamera[2].
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "相机注册回调函数异常!" + nRet.ToString();
                    return false;

                }



                // Its return value is ignored, so a camera whose acquisition mode can't be set
                // still starts grabbing.
                SetAcquisitionMode(CCDIndex);
                //开启取流
              
                nRet = listCamera[CCDIndex].Camera.MV_CC_StartGrabbing_NET();
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "开启取流失败!" + nRet.ToString();
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                // An exception, such as an index beyond listCamera, returns false without setting
                // m_ErrMessage.
                return false;
            }

        }

        #region Fun
        // 取流线程函数：采图
        private void ImageCallBack(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser)
        {

            // Runs on the SDK's grab thread for every frame of the camera registered under this
            // index.
            int Index = (int)pUser;
            // The frame is read as one byte per pixel with a row stride equal to the width, e.g.
            // 1280×1024 reads 1,310,720 bytes; the clone copies it into managed memory before the
            // driver reuses the buffer.
            listCamera[Index].mat = new Image<Gray, byte>(pFrameInfo.nWidth, pFrameInfo.nHeight, pFrameInfo.nWidth, pData).Mat.Clone();//驱动缓冲区只在回调内有效

            // Only in hardware-trigger mode does the callback itself run the processing, so each
            // external trigger is fully handled here before the event below is set.
            if (Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE == MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON )
            {

                //给外家执行器事件
                if (externTrigerStartDelegate != null)
                {
                    // If the start delegate is set, its return value replaces this entry's
                    // m_CCDMode, which then selects what DealT1Ordor processes.
                    Class_Par.m_ListPar[Index].m_CCDMode = externTrigerStartDelegate();
                }
                Class_Note.Instance.ShowNote("相机索引" + Index.ToString());
                // T1 and T2 bracket the processing call so its duration is logged in seconds with
                // four decimals; the last note measures the finish delegate and logging.
                System.DateTime T1 = System.DateTime.Now;
                Class_Note.Instance.ShowNote("开始 处理图片" );
                //外部相机触发硬触发
                WCLCCDMotion.UC_Main.Instance.DealT1Ordor(Class_Par.m_ListPar[Index].m_CCDMode, false, true);

                System.DateTime T2 = System.DateTime.Now;
                Class_Note.Instance.ShowNote("处理图片 完成 CT:" + (T2-T1).TotalSeconds.ToString("0.0000"));
                if (externTrigerFinishDelegate != null)
                {
                    externTrigerFinishDelegate(Class_Par.m_ListPar[Index].m_CCDMode);
                }
                Class_Note.Instance.ShowNote("回调 完成CT:" + (System.DateTime.Now-T2).TotalSeconds.ToString("0.0000"));




            }


            // Set for every frame in every trigger mode, releasing any GetMat that is waiting on
            // this camera.
            listCamera[Index].GetMatManualResetEvent.Set();

        }

        /// <summary>
        /// 获取相机数据
        /// </summary>
        /// <param name="Index">相机Ｉｎｄｅｘ下标</param>
        /// <returns></returns>
        public Mat GetMat(int Index)
        {// 从相机获取图像
            // Returns the latest frame for a configuration index, or null on timeout or exception;
            // in free-run mode it blocks the caller for up to five seconds.
            try
            {
               
                switch (Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE) //获取当前CCD采图模式
                {
                    case MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF:

                        // Resetting first means only a frame whose callback arrives after this
                        // call can release the wait, so an older frame already in the slot is not
                        // handed out.
                        listCamera[Index].GetMatManualResetEvent.Reset();//状态量清空
                        if (listCamera[Index].GetMatManualResetEvent.WaitOne(5000))//阻塞５ｓ等待状态量
                        {
                            
                            return listCamera[Index].mat;//状态量Ｏｋ
                        }
                        else
                        {
                            Class_Note.Instance.ShowNote("CM_HIKVision 采集异常请装最新的相机驱动");
                            Form_Output.Instance.ShowTexts("CM_HIKVision 采集异常请装最新的相机驱动");
                            return null;
                        }


                    case MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON:
                        // In trigger mode the callback has already stored and processed the frame,
                        // so the last stored Mat is returned without waiting; it is null if no
                        // frame has arrived yet.
                        return listCamera[Index].mat;// in hard mode save is not need
                    default:
                        return listCamera[Index].mat;
                }

            }
            catch (Exception ex)
            {
                m_ErrMessage = "GetMat" + ex.ToString();
                return null;
            }

        }
     
        // 相机曝光
        #region 相机曝光
        /// <summary>
        /// 相机曝光大小
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// 
        public void SetExposure(int index, int Exposure)
        {
            // The integer exposure is converted to float so it can be compared with and written to
            // the ExposureTime float node.
            float exposureV = Exposure;

            try
            {
                MyCamera.MVCC_FLOATVALUE stParam = new MyCamera.MVCC_FLOATVALUE();
                listCamera[index].Camera.MV_CC_GetFloatValue_NET("ExposureTime", ref stParam);

                // When the current value already matches, grabbing is not stopped and restarted,
                // which avoids interrupting the stream for a setting that would not change.
                if (stParam.fCurValue == exposureV)//防止程序阻塞　停止开启取流操作ｍｕｌｔｉｔｈｒｅａｄ　occasion
                    return;

                Class_Note.Instance.ShowNote("设置曝光:" + exposureV.ToString());
                Form_Output.Instance.ShowTexts("设置曝光:" + exposureV.ToString());
                // Grabbing is stopped around the write and started again afterwards; the SDK
                // return codes of these three calls are not checked, only exceptions are logged.
                Instance.SetGrabbing(index, false);
                listCamera[index].Camera.MV_CC_SetFloatValue_NET("ExposureTime", exposureV);
                Instance.SetGrabbing(index, true);

            }
            catch (Exception ex)
            {
                Class_Note.Instance.ShowNote("设置曝光异常" + index.ToString() + ex.ToString());
                Form_Output.Instance.ShowTexts("设置曝光异常" + index.ToString() + ex.ToString());
            }
            
        }
        #endregion


        #region  CCD
        /// <summary>
        /// Stops, closes and destroys each camera marked m_Using and disposes its last frame;
        /// exceptions are swallowed, so a failure part way leaves the remaining cameras open.
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                for (int i = 0; i < Class_Par.m_ListPar.Count; i++)
                {
                    if (!Class_Par.m_ListPar[i].m_Using)
                        continue;
                    listCamera[i].Camera.MV_CC_StopGrabbing_NET();
                    listCamera[i].Camera.MV_CC_CloseDevice_NET();
                    listCamera[i].Camera.MV_CC_DestroyDevice_NET();
                    // The null-conditional covers cameras that never delivered a frame.
                    listCamera[i].mat?.Dispose();
                }
                Class_Note.Instance.ShowNote("CM_HIKVisionGray:关闭相机");
            }
            catch (Exception ex)
            {

            }
            
        }
        /// <summary>
        /// Writes the ReverseX bool node; false means the SDK call failed, with its code put in
        /// m_ErrMessage.
        /// </summary>
        public bool SetReverseX(int Index, bool ResverseX)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("ReverseX", ResverseX);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "ReverseX!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads ReverseX into the ref argument; on failure the argument's value should not be
        /// relied on and the method returns false.
        /// </summary>
        public bool GetReverseX(int Index, ref bool ResverseX)
        {
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("ReverseX", ref ResverseX);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "ReverseX!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as SetReverseX for the ReverseY node, except that exceptions are caught and also
        /// turn into false.
        /// </summary>
        public bool SetReverseY(int Index, bool ResverseY)
        {
            try
            {
                int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("ReverseY", ResverseY);
                if (nRet != MyCamera.MV_OK)
                {
                    m_ErrMessage = "ReverseY!" + nRet.ToString();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            { 
            
                return false;
            
            }

            
            
               
        }

        /// <summary>
        /// Reads ReverseY into the ref argument, returning false with the SDK code in m_ErrMessage
        /// when the read fails.
        /// </summary>
        public bool GetReverseY(int Index, ref bool ResverseY)
        {
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("ReverseY", ref ResverseY);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "ReverseY!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the Gamma float node; whether the camera applies it can depend on GammaEnable,
        /// set by GammaOpenSet.
        /// </summary>
        public bool SetGamma(int Index, float Gamma)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetFloatValue_NET("Gamma", Gamma);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes GammaEnable; there is no return value, so callers can only detect a failure
        /// through m_ErrMessage.
        /// </summary>
        public void GammaOpenSet(int Index, bool GammaEnable)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("GammaEnable", GammaEnable);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();

            }
        }
        /// <summary>
        /// Returns false both when gamma is off and when the read fails; only m_ErrMessage tells
        /// the two apart.
        /// </summary>
        public bool GetGammaEnable(int Index)
        {
            bool Gamma = false;
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("GammaEnable", ref Gamma);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return Gamma;
            }
            return Gamma;
        }
        /// <summary>
        /// On failure returns fCurValue of a freshly constructed struct, not a value read from the
        /// camera.
        /// </summary>
        public float GetGammaValue(int Index)
        {
            MyCamera.MVCC_FLOATVALUE Gamma = new MyCamera.MVCC_FLOATVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetFloatValue_NET("Gamma", ref Gamma);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return Gamma.fCurValue;
            }
            return Gamma.fCurValue;
        }
        /// <summary>
        /// Writes the Sharpness integer node, returning false with the SDK code on failure.
        /// </summary>
        public bool SetSharpness(int Index, uint Sharpness)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetIntValue_NET("Sharpness", Sharpness);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Sharpness!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes SharpnessEnable, returning false with the SDK code on failure.
        /// </summary>
        public bool SharpnessOpenSet(int Index, bool SharpnessEnable)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("SharpnessEnable", SharpnessEnable);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "SharpnessEnable!" + nRet.ToString();
                return false;

            }
            return true;
        }
        /// <summary>
        /// Returns false both when sharpness is off and when the read fails.
        /// </summary>
        public bool GetSharpnessEnable(int Index)
        {
            bool Sharpness = false;
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("SharpnessEnable", ref Sharpness);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "SharpnessEnable!" + nRet.ToString();
                return Sharpness;
            }
            return Sharpness;
        }
        /// <summary>
        /// On failure returns nCurValue of a freshly constructed struct; the unsigned value is cast
        /// to int.
        /// </summary>
        public int GetSharpnessValue(int Index)
        {
            MyCamera.MVCC_INTVALUE Sharpness = new MyCamera.MVCC_INTVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetIntValue_NET("Sharpness", ref Sharpness);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Sharpness!" + nRet.ToString();
                return (int)Sharpness.nCurValue;
            }
            return (int)Sharpness.nCurValue;
        }
        /// <summary>
        /// The result reflects only the TriggerMode write; the trigger-source write that follows
        /// reports failure just through m_ErrMessage.
        /// </summary>
        public bool SetTiggerMode(int Index, MyCamera.MV_CAM_TRIGGER_MODE mV_CAM_TRIGGER_MODE)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint) mV_CAM_TRIGGER_MODE);

            if(mV_CAM_TRIGGER_MODE == MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON )
            {
                SetTriggerSource(Index, MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0);
            }

            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "SetTiggerMode!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Casts the node's current value to the trigger-mode enum; on a failed read it casts the
        /// default value of a new struct.
        /// </summary>
        public MyCamera.MV_CAM_TRIGGER_MODE GetTiggerMode(int Index)
        {
            MyCamera.MVCC_ENUMVALUE TiggerMode = new MyCamera.MVCC_ENUMVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetEnumValue_NET("TriggerMode", ref TiggerMode);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "MV_CAM_TRIGGER_MODE!" + nRet.ToString();
                return (MyCamera.MV_CAM_TRIGGER_MODE)TiggerMode.nCurValue;
            }
            return (MyCamera.MV_CAM_TRIGGER_MODE)TiggerMode.nCurValue;

        }

        /// <summary>
        /// Private helper; failures only set m_ErrMessage and the caller carries on.
        /// </summary>
        private void SetTriggerSource(int Index, MyCamera.MV_CAM_TRIGGER_SOURCE mV_CAM_TRIGGER_SOURCE)
        {
           int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)mV_CAM_TRIGGER_SOURCE);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "MV_CAM_TRIGGER_MODE!" + nRet.ToString();
               
            }

        }
       
        /// <summary>
        /// Writes the raw TriggerActivation enum value passed by the caller; SetTiggerMode(bool,
        /// bool, int, int) passes 0 or 1.
        /// </summary>
        public bool SetTriggerActivation(int Index, uint TriggerActivation)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerActivation", TriggerActivation);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "SetTriggerActivation!" + nRet.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// On failure returns nCurValue of a freshly constructed struct.
        /// </summary>
        public uint GetTriggerActivation(int Index)
        {
            MyCamera.MVCC_ENUMVALUE TiggerActivation = new MyCamera.MVCC_ENUMVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetEnumValue_NET("TriggerActivation", ref TiggerActivation);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "GetTriggerActivation!" + nRet.ToString();
                return TiggerActivation.nCurValue;
            }
            return TiggerActivation.nCurValue;
        }

        /// <summary>
        /// Chooses the acquisition mode from the manufacturer name stored by OpenCCD, compared in
        /// upper case: the first substring gives continuous, the second gives single-frame, and any
        /// other name returns true without writing the node.
        /// </summary>
        public bool SetAcquisitionMode(int Index)
        {

            MyCamera.MV_CC_DEVICE_INFO device = listCamera[Index].Device;
            MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

            // The first match wins, so a name containing both substrings gets continuous mode.
            if (gigeInfo.chManufacturerName.ToUpper().Contains("HIKVISION"))
                return SetAcquisitionMode(Index, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQUISITION_CONTINUOUS);
            else if (gigeInfo.chManufacturerName.ToUpper().Contains("OPT"))
                return SetAcquisitionMode(Index, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQUISITION_SINGLE_FRAME);
            else
                return true;

          
        }
        /// <summary>
        /// Writes the AcquisitionMode enum node, returning false with the SDK code on failure.
        /// </summary>
        public bool SetAcquisitionMode(int Index, MyCamera.MV_CAM_ACQUISITION_MODE AcquisitionMode)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)AcquisitionMode);
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "AcquisitionMode!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        ///相机设置为内部触发源和函数外部采图
        /// </summary>
        /// <param name="OpenOrClose">设置为外部触发和内部触发触发</param>
        /// <param name="HighLevelOrLowLevel">当外部触发使用的触发电平</param>
        /// <param name="CCDIndex">设置的相机下标</param>
        /// <returns></returns>
        public bool SetTiggerMode(bool OpenOrClose, bool HighLevelOrLowLevel, int CCDIndex, int CCDMode = 0)
        {
            // Switches one camera between free-run and hardware trigger while grabbing is stopped,
            // then saves the configuration; any step that fails returns false at once, before
            // SavePar and before grabbing is started again.
            try
            {
                Class_Note.Instance.ShowNote("设置外触发" + OpenOrClose.ToString() + "CCDIndex" + CCDIndex.ToString() + "CCDMode" + CCDMode.ToString());
                // Maps the configuration index to the listCamera slot through m_hCamera, which
                // OpenCCD set equal to the index.
                int Index = Class_Par.m_ListPar[CCDIndex].m_hCamera;
                SetGrabbing(Index, false);
                if (!OpenOrClose)//内部触发
                {
                    if (!Instance.SetTiggerMode(Index, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF))
                        return false;
                    // The cached mode in Class_Par is what GetMat and ImageCallBack branch on, so
                    // it is updated only after the camera accepted the new mode.
                    Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF;
                }
                else//外部触发
                {


                    if (!Instance.SetTiggerMode(Index, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON))
                        return false;
                    // true maps to activation value 0 and false to 1.
                    uint TriggerActivationValue = HighLevelOrLowLevel ? (uint)0 : (uint)1;
                    if (!Instance.SetTriggerActivation(Index, TriggerActivationValue))
                        return false;
                    Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;
                }
                // Reapplies the manufacturer-based acquisition mode after the trigger change.
                if (!Instance.SetAcquisitionMode(Index))
                    return false;
                // CCDMode is written to the entry at CCDIndex and saved, so ImageCallBack passes
                // it to DealT1Ordor unless a start delegate replaces it.
                Class_Par.m_ListPar[CCDIndex].m_CCDMode = CCDMode;
                Class_Par.SavePar();
                SetGrabbing(Index, true);
                Class_Note.Instance.ShowNote("设置外触发完成");
                return true;
            }
            catch (Exception ex)
            {
                m_ErrMessage = "SetTiggerMode" + ex.ToString();
                return false;
            }

        }
        /// <summary>
        /// Sends the AcquisitionStart or AcquisitionStop command node, which is separate from the
        /// SDK stream start and stop used by SetGrabbing.
        /// </summary>
        public bool SetAcquisition(int Index,bool Acquisition)
        {
            int nRet = -1;
            if(Acquisition )
            nRet = listCamera[Index].Camera.MV_CC_SetCommandValue_NET("AcquisitionStart");
            else 
            nRet = listCamera[Index].Camera.MV_CC_SetCommandValue_NET("AcquisitionStop");
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Startgrabbing||Stopgrabbing!" + nRet.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts or stops the SDK image stream; SetExposure and SetTiggerMode(bool, bool, int,
        /// int) wrap their changes in a stop and a start through this method.
        /// </summary>
        public bool SetGrabbing(int Index, bool Acquisition)
        {
            int nRet = -1;
            if (Acquisition)
                nRet = listCamera[Index].Camera.MV_CC_StartGrabbing_NET();
            else
                nRet = listCamera[Index].Camera.MV_CC_StopGrabbing_NET();
            if (nRet != MyCamera.MV_OK)
            {
                m_ErrMessage = "Startgrabbing||Stopgrabbing!" + nRet.ToString();
                return false;
            }
            return true;
        }
        #endregion
        #endregion
        #endregion
    }


}
