/*
 * Keeps each camera slot's settings in static fields and reads or writes them as XML in
 * Class_Par.xml beside the program. LoadPar and SavePar copy between the static fields and the
 * instance fields, because XmlSerializer writes only instance members. SnGetCCDIndex maps a serial
 * number to its slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MvCamCtrl.NET;

namespace CM_HIKVision
{
    /// <summary>
    /// 一个相机位的参数
    /// </summary>
    public class Class_CCDPar
    {
        public string m_chSerialNumber = "";
        public bool m_Open = true;
        public MyCamera.MV_CAM_TRIGGER_MODE mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF;
        public bool ResverseX;
        public bool ResverseY;
        public int m_CCDMode;
        /// <summary>
        /// Marked XmlIgnore, so these are never saved and a load leaves them at 0 and false until
        /// set at run time.
        /// </summary>
        [XmlIgnore]
        public int m_hCamera;//运行时 相机下标
        [XmlIgnore]
        public bool m_Using;//运行时 相机已打开
    }

    /// <summary>
    /// 相机参数，保存在程序目录下 Class_Par.xml
    /// </summary>
    public class Class_Par
    {
        #region 字段属性
        public static readonly string m_ParPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Class_Par.xml");
        public static int CCDCount;//识别到的相机数量
        public static bool m_UsingCheckchSerialNumber;//按SN匹配相机位
        public static List<Class_CCDPar> m_ListPar = new List<Class_CCDPar>();

        //文件内容
        public bool UsingCheckchSerialNumber;
        public List<Class_CCDPar> ListPar;
        #endregion

        #region 方法
        public static void LoadPar()
        {
            // A missing file makes File.OpenRead throw, and nothing here catches it.
            using (FileStream stream = File.OpenRead(m_ParPath))
            {
                Class_Par par = (Class_Par)new XmlSerializer(typeof(Class_Par)).Deserialize(stream);
                m_UsingCheckchSerialNumber = par.UsingCheckchSerialNumber;
                // Replaces the whole list, so entries held from before the load are no longer the
                // ones in use.
                m_ListPar = par.ListPar;
            }
        }

        public static void SavePar()
        {
            using (FileStream stream = File.Create(m_ParPath))
            {
                new XmlSerializer(typeof(Class_Par)).Serialize(stream, new Class_Par { UsingCheckchSerialNumber = m_UsingCheckchSerialNumber, ListPar = m_ListPar });
            }
        }

        public static int SnGetCCDIndex(string chSerialNumber)
        {
            // Returns -1 when no slot has that serial number; with duplicates the first slot wins.
            return m_ListPar.FindIndex(par => par.m_chSerialNumber == chSerialNumber);
        }
        #endregion
    }
}
