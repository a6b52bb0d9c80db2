// Stand-in for UC_Main of WCLCCDMotion, the host program that loads this module: it only reports each call.
using System;

namespace WCLCCDMotion
{
    public class UC_Main
    {
        static UC_Main _instance;

        public static UC_Main Instance
        {
            get
            {
                if (_instance == null) _instance = new UC_Main();
                return _instance;
            }
        }

        public void DealT1Ordor(int CCDMode, bool b1, bool b2)
        {
            Console.WriteLine("DealT1Ordor(" + CCDMode + ", " + b1 + ", " + b2 + ")");
        }
    }
}
