using System;
using System.Data;
using cppControlLib1;
using KartIslemleri;

namespace Ornek
{
    // Örnek: kütüphaneleri çağıran bir ön büro programı. Bu makinenin kodlayıcı portunu Util.dtEncoderSettings'e yazar,
    // TestPort, ClearRecordsAll, KartBicimlendir ve CardInformation'ı birer kez çağırır.
    // mono Ornek.exe <COM port no> <iş istasyonu>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Both args[0] and args[1] are read below, so running with fewer than two arguments
            // throws IndexOutOfRangeException.
            Util.dtEncoderSettings = new DataTable();
            Util.dtEncoderSettings.Columns.Add("ws");
            Util.dtEncoderSettings.Columns.Add("com");
            // The table holds only this machine's name, so KartBicimlendir finds no port for any
            // other workstation name in args[1].
            Util.dtEncoderSettings.Rows.Add(Environment.MachineName, args[0]);

            cppControlLib1Control cpp = new cppControlLib1Control();
            // args[0] must be an integer here, or Convert.ToInt32 throws FormatException.
            cpp.SetComPort(Convert.ToInt32(args[0]));
            Console.WriteLine("TestPort: " + cpp.TestPort());
            Console.WriteLine("ClearRecordsAll: " + cpp.ClearRecordsAll(0));
            Console.WriteLine("KartBicimlendir: " + new SelrariaOtelKart().KartBicimlendir(args[1]));
            cpp.CardInformation();
        }
    }
}
