// The host's part: sets the hooks, opens the cameras, takes pictures, triggers camera 0 once, closes.
using System;
using System.Linq;
using System.Threading;
using CM_HIKVision;
using Emgu.CV;
using MvCamCtrl.NET;

namespace CM_HIKVision.Example
{
    class Program
    {
        static int Main()
        {
            Class_Tool tool = Class_Tool.Instance;
            ManualResetEvent finished = new ManualResetEvent(false);
            // The start hook answers 7 as the processing mode; the finish hook gets a mode back
            // and sets finished, which releases the wait below.
            tool.externTrigerStartDelegate = () => 7;
            tool.externTrigerFinishDelegate = mode =>
            {
                Console.WriteLine("triggered picture handled, mode " + mode);
                finished.Set();
            };
            if (!tool.InitCCD())
            {
                Console.WriteLine(tool.m_ErrMessage);
                return 1;
            }
            for (int i = 0; i < Class_Par.m_ListPar.Count; i++)
            {
                // Slots not marked m_Using give null and are skipped; the mean is taken over the
                // picture's raw bytes.
                Mat mat = Class_Par.m_ListPar[i].m_Using ? tool.GetMat(i) : null;
                if (mat != null)
                    Console.WriteLine("camera " + i + ": " + mat.Width + "x" + mat.Height + ", mean gray " + mat.GetRawData().Average(b => b).ToString("0.0"));
            }
            tool.SetExposure(0, 8000);
            tool.SetTiggerMode(true, true, 0, 7);
            // Needs at least one slot in m_ListPar.
            MyCamera.TriggerLine0(Class_Par.m_ListPar[0].m_chSerialNumber);
            // Waits up to 5000 ms for the finish hook; on timeout it reports this and still closes
            // the cameras.
            if (!finished.WaitOne(5000))
                Console.WriteLine("no triggered picture");
            tool.CloseCamera();
            return 0;
        }
    }
}
