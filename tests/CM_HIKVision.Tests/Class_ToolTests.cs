using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CL_LogNote;
using CM_HIKVision;
using FormTextShow;
using MvCamCtrl.NET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CM_HIKVision.Tests
{
    public class Class_ToolTests : IDisposable
    {
        static readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CM_HIKVision.Tests")).FullName;
        readonly Class_Tool m_Tool = Class_Tool.Instance;
        /// <summary>
        /// The picture field 4x2 makes a 4-wide, 2-high gradient, so a Mat width of 4 identifies
        /// camera A, 6 camera B and 8 camera C in the assertions.
        /// </summary>
        const string CameraA = "A,MV-A,HIKVISION,4x2";
        const string CameraB = "B,MV-B,HIKVISION,6x2";

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, but
        /// Class_Tool.Instance is shared, so cameras, delegates and the camera list are reset here.
        /// </summary>
        public void Dispose()
        {
            m_Tool.CloseCamera();
            m_Tool.externTrigerStartDelegate = null;
            m_Tool.externTrigerFinishDelegate = null;
            m_Tool.m_ListClass_Camera.Clear();
        }

        #region 帮助
        static Class_CCDPar Slot(string serialNumber, bool trigger = false)
        {
            return new Class_CCDPar { m_chSerialNumber = serialNumber, mV_CAM_TRIGGER_MODE = trigger ? MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON : MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF };
        }

        // 保存相机位参数（内存清空），连接相机（null：列表读不到）
        static void Save(bool checkSerialNumber, Class_CCDPar[] slots, params string[] cameras)
        {
            Class_Par.m_UsingCheckchSerialNumber = checkSerialNumber;
            Class_Par.m_ListPar = slots.ToList();
            Class_Par.SavePar();
            // Clearing the in-memory list means InitCCD has to read the slots back from the file
            // SavePar just wrote.
            Class_Par.m_ListPar = null;
            string list = Path.Combine(m_Dir, cameras == null ? "missing.txt" : "cameras.txt");
            if (cameras != null)
                File.WriteAllLines(list, cameras);
            Environment.SetEnvironmentVariable("MVCAM_DEVICES", list);
        }

        bool Init(bool checkSerialNumber, Class_CCDPar[] slots, params string[] cameras)
        {
            Save(checkSerialNumber, slots, cameras);
            return m_Tool.InitCCD();
        }

        // 相机A，3x2 PGM 像素 1..6
        static string PgmCamera()
        {
            File.WriteAllBytes(Path.Combine(m_Dir, "a.pgm"), Encoding.ASCII.GetBytes("P5\n# test\n3 2\n255\n").Concat(new byte[] { 1, 2, 3, 4, 5, 6 }).ToArray());
            return "A,MV-A,HIKVISION,a.pgm";
        }

        /// <summary>
        /// The daily log keeps growing across tests and runs, so callers compare the count before
        /// and after an action instead of an absolute number.
        /// </summary>
        static int Notes(string text)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            return File.Exists(path) ? File.ReadAllLines(path).Count(line => line.Contains(text)) : 0;
        }

        /// <summary>
        /// Reads the last entry of the ListBox that is the output form's first control; an empty
        /// string when there is none.
        /// </summary>
        static string LastOutput()
        {
            return ((ListBox)Form_Output.Instance.Controls[0]).Items.Cast<object>().LastOrDefault()?.ToString() ?? "";
        }
        #endregion

        #region 打开 关闭
        [Fact]
        public void InitCCD_LoadsTheSlotsAndOpensEachOpenOne()
        {
            Class_CCDPar mirrored = Slot("A");
            mirrored.ResverseX = true;
            Class_CCDPar closed = Slot("B");
            closed.m_Open = false;
            // Three cameras are connected; slot 1 is closed and camera C has no slot.
            Assert.True(Init(false, new[] { mirrored, closed }, CameraA, CameraB, "C,MV-C,HIKVISION,8x2"));//相机C没有相机位
            bool reverseX = false;
            Assert.True(m_Tool.GetReverseX(0, ref reverseX) && reverseX);
            Assert.Equal(4, m_Tool.GetMat(0).Width);
            // CCDCount is expected to equal all three enumerated cameras when serial numbers are
            // not checked.
            Assert.Equal(3, Class_Par.CCDCount);
            Assert.False(Class_Par.m_ListPar[1].m_Using);
        }

        [Fact]
        public void InitCCD_FailsWhenEnumerationOrOpeningFails()
        {
            Assert.False(Init(false, new[] { Slot("A") }, null));
            Assert.StartsWith("Enumerate devices fail", m_Tool.m_ErrMessage);
            // 相机A打不开（图片文件不存在）
            Assert.False(Init(false, new[] { Slot("A"), Slot("B") }, "A,MV-A,HIKVISION,missing.pgm", CameraB));
            // InitCCD reports failure for camera A, yet slot 1 is still expected to hold camera B,
            // 6 pixels wide.
            Assert.StartsWith("初始化相机异常---Open", m_Tool.m_ErrMessage);
            Assert.Equal(6, m_Tool.GetMat(1).Width);
        }

        [Fact]
        public void InitCCD_MatchesCamerasToSlotsBySerialNumber()
        {
            // 相机位0、1的相机未连接，相机B没有相机位
            Assert.True(Init(true, new[] { Slot("X"), Slot("Y"), Slot("A") }, CameraA, CameraB));
            // With serial checking on, only camera A matches a slot, so one camera counts.
            Assert.Equal(1, Class_Par.CCDCount);
            Assert.False(Class_Par.m_ListPar[0].m_Using || Class_Par.m_ListPar[1].m_Using);
            Assert.Equal(4, m_Tool.GetMat(2).Width);
        }

        [Fact]
        public void InitCCD_LetsTheUserChooseTheCamerasWhenMoreAreConnected()
        {
            int listed = 0;
            // A WinForms timer ticks only while a message loop runs on this thread, so its handler
            // runs while InitCCD is showing the selection form, picks camera C and accepts.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<Form_SelectCCD>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                ComboBox comboBox = form.Controls[0].Controls.OfType<ComboBox>().First();
                listed = comboBox.Items.Count;
                comboBox.SelectedIndex = comboBox.FindString("C");
                form.AcceptButton.PerformClick();
            };
            timer.Start();
            Assert.True(Init(true, new[] { Slot("A"), Slot("B") }, CameraA, CameraB, "C,MV-C,HIKVISION,8x2"));
            // The combo box is expected to offer all three connected cameras.
            Assert.Equal(3, listed);
            // Slot 0 takes the chosen C while slot 1 keeps B, and the choice is expected in the
            // saved parameter file.
            Assert.Equal(new[] { "C", "B" }, Class_Par.m_ListPar.Select(par => par.m_chSerialNumber));
            Assert.Contains("<m_chSerialNumber>C</m_chSerialNumber>", File.ReadAllText(Class_Par.m_ParPath));
            Assert.Equal(8, m_Tool.GetMat(0).Width);
        }

        [Fact]
        public void CloseCamera_ClosesTheCameraOfEverySlot()
        {
            // 相机位0 硬触发还没有图片，相机位1 未连接，相机位2 超出识别的相机数量
            Assert.True(Init(true, new[] { Slot("A", true), Slot("X"), Slot("B") }, CameraA, CameraB));
            // One "关闭相机" note is expected per CloseCamera call.
            int notes = Notes("关闭相机");
            m_Tool.CloseCamera();
            // After closing, acquisition commands fail for the triggered slot and for slot 2
            // alike.
            Assert.False(m_Tool.SetAcquisition(0, true));
            Assert.False(m_Tool.SetAcquisition(2, true));
            Assert.Equal(notes + 1, Notes("关闭相机"));
        }
        #endregion

        #region 采图
        [Fact]
        public void GetMat_ReturnsTheCamerasNextPicture()
        {
            Assert.True(Init(false, new[] { Slot("A") }, PgmCamera()));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, m_Tool.GetMat(0).GetRawData());
        }

        [Fact]
        public void GetMat_GivesNullAndANoteWhenNoFrameComes()
        {
            Assert.True(Init(false, new[] { Slot("A") }, CameraA));
            Assert.True(m_Tool.SetAcquisition(0, false));
            int notes = Notes("采集异常");
            Assert.Null(m_Tool.GetMat(0));
            Assert.Equal(notes + 1, Notes("采集异常"));
            Assert.Contains("采集异常", LastOutput());
        }

        [Fact]
        public void TriggeredPicture_GoesToTheHostWithItsMode()
        {
            ManualResetEvent finished = new ManualResetEvent(false);
            int finishedMode = -1;
            // The start delegate's 5 is expected to reach both the finish delegate and the host's
            // DealT1Ordor call, captured from the console.
            m_Tool.externTrigerStartDelegate = () => 5;
            m_Tool.externTrigerFinishDelegate = mode =>
            {
                finishedMode = mode;
                finished.Set();
            };
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Assert.True(Init(false, new[] { Slot("A", true) }, PgmCamera()));
            MyCamera.TriggerLine0("A");
            Assert.True(finished.WaitOne(5000));
            Assert.Equal(5, finishedMode);
            Assert.Contains("DealT1Ordor(5, False, True)", output.ToString());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, m_Tool.GetMat(0).GetRawData());
        }

        [Fact]
        public void Acquisition_StopsAndStartsTheFramesAsAsked()
        {
            int frames = 0;
            m_Tool.externTrigerFinishDelegate = mode => Interlocked.Increment(ref frames);
            // Pulses camera O, waits 300 ms for any frame to arrive and returns the running frame
            // count.
            Func<int> pulse = () =>
            {
                MyCamera.TriggerLine0("O");
                Thread.Sleep(300);
                return frames;
            };
            Assert.True(Init(false, new[] { Slot("O", true) }, "O,OPT-A,OPT,4x2"));
            // Trace: single frame leaves 1 frame, then 0 left, so the second pulse adds nothing;
            // AcquisitionStart refills one frame (2); after switching to continuous,
            // AcquisitionStop blocks the pulse (still 2); restarting grabbing restarts acquisition
            // in continuous mode, so each later pulse gives one frame (3, 4).
            Assert.Equal(1, pulse());//OPT 单帧
            Assert.Equal(1, pulse());
            Assert.True(m_Tool.SetAcquisition(0, true));
            Assert.Equal(2, pulse());
            Assert.True(m_Tool.SetAcquisitionMode(0, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQUISITION_CONTINUOUS));
            Assert.True(m_Tool.SetAcquisition(0, false));
            Assert.Equal(2, pulse());
            Assert.True(m_Tool.SetGrabbing(0, false) && m_Tool.SetGrabbing(0, true));
            Assert.Equal(3, pulse());
            Assert.Equal(4, pulse());
        }
        #endregion

        #region 相机参数
        [Fact]
        public void SetTiggerMode_SwitchesToLine0AndBackAndSavesTheSlot()
        {
            Assert.True(Init(false, new[] { Slot("A") }, CameraA));
            // Switching to trigger mode is expected to set activation 1 and write the mode and the
            // 3 into the saved slot.
            Assert.True(m_Tool.SetTiggerMode(true, false, 0, 3));
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON, m_Tool.GetTiggerMode(0));
            Assert.Equal(1u, m_Tool.GetTriggerActivation(0));
            string saved = File.ReadAllText(Class_Par.m_ParPath);
            Assert.Contains("MV_TRIGGER_MODE_ON", saved);
            Assert.Contains("<m_CCDMode>3</m_CCDMode>", saved);
            // Back in free-run, GetMat is expected to get a frame without any pulse.
            Assert.True(m_Tool.SetTiggerMode(false, true, 0));
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF, m_Tool.GetTiggerMode(0));
            Assert.NotNull(m_Tool.GetMat(0));
        }

        [Fact]
        public void SetExposure_ChangesTheCameraOnceAndKeepsGrabbing()
        {
            Assert.True(Init(false, new[] { Slot("A") }, CameraA));
            int notes = Notes("设置曝光:1234");
            // The second identical call is expected to add no log note.
            m_Tool.SetExposure(0, 1234);
            m_Tool.SetExposure(0, 1234);
            Assert.Equal(notes + 1, Notes("设置曝光:1234"));
            Assert.NotNull(m_Tool.GetMat(0));
        }

        [Fact]
        public void SetReverse_MirrorsThePictures()
        {
            Assert.True(Init(false, new[] { Slot("A") }, PgmCamera()));
            Emgu.CV.Mat before = m_Tool.GetMat(0);
            bool reverseX = false, reverseY = false;
            Assert.True(m_Tool.SetReverseX(0, true) && m_Tool.SetReverseY(0, true));
            Assert.True(m_Tool.GetReverseX(0, ref reverseX) && m_Tool.GetReverseY(0, ref reverseY) && reverseX && reverseY);
            // Both axes reversed: output pixel (0,0) reads source (2,1), which is 6, so the six
            // bytes come out in reverse order.
            Assert.Equal(new byte[] { 6, 5, 4, 3, 2, 1 }, m_Tool.GetMat(0).GetRawData());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, before.GetRawData());//已取的图片不随后来的帧变
        }

        [Fact]
        public void Gamma_IsSetAndReadBack()
        {
            Assert.True(Init(false, new[] { Slot("A") }, CameraA));
            m_Tool.GammaOpenSet(0, true);
            Assert.True(m_Tool.SetGamma(0, 0.5f));
            Assert.True(m_Tool.GetGammaEnable(0));
            Assert.Equal(0.5f, m_Tool.GetGammaValue(0));
        }

        [Fact]
        public void Sharpness_IsSetAndReadBack()
        {
            Assert.True(Init(false, new[] { Slot("A") }, CameraA));
            Assert.True(m_Tool.SharpnessOpenSet(0, true) && m_Tool.SetSharpness(0, 40));
            Assert.True(m_Tool.GetSharpnessEnable(0));
            Assert.Equal(40, m_Tool.GetSharpnessValue(0));
        }

        [Fact]
        public void Par_SurvivesARestartAndFindsSlotsBySerialNumber()
        {
            Class_CCDPar slot = Slot("B", true);
            slot.m_Open = false;
            slot.ResverseY = true;
            slot.m_CCDMode = 4;
            slot.m_Using = true;
            // No cameras are passed, so an empty cameras.txt is written; only the parameter file
            // matters here.
            Save(true, new[] { Slot("A"), slot });
            Class_Par.LoadPar();
            Class_CCDPar loaded = Class_Par.m_ListPar[1];
            Assert.True(Class_Par.m_UsingCheckchSerialNumber);
            // m_Using was saved as true but is expected to load as false, while every other field
            // round-trips.
            Assert.Equal(("B", false, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON, false, true, 4, false),
                (loaded.m_chSerialNumber, loaded.m_Open, loaded.mV_CAM_TRIGGER_MODE, loaded.ResverseX, loaded.ResverseY, loaded.m_CCDMode, loaded.m_Using));
            // SnGetCCDIndex gives the slot index of a serial number, or -1 when no slot has it.
            Assert.Equal(1, Class_Par.SnGetCCDIndex("B"));
            Assert.Equal(-1, Class_Par.SnGetCCDIndex("Z"));
        }
        #endregion

        [Fact]
        public void Messages_LandInTheLogAndTheOutputWindow()
        {
            string text = "note " + Guid.NewGuid();
            Form_Output.Instance.Show();
            // The note and the output text come from a worker thread; the loop below pumps
            // messages for up to about a second so the output window can show the text.
            Thread thread = new Thread(() =>
            {
                Class_Note.Instance.ShowNote(text);
                Form_Output.Instance.ShowTexts(text);
            });
            thread.Start();
            thread.Join();
            Assert.Equal(1, Notes(text));
            for (int i = 0; i < 100 && !LastOutput().EndsWith(text); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.EndsWith(text, LastOutput());
            Form_Output.Instance.Close();
        }
    }
}
