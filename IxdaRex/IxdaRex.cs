using System;
using System.Windows.Forms;
using KartIslemleri;

namespace IxdaRex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SelrariaOtelKart KartIslem = new SelrariaOtelKart();

            string Parametreler = "";
            Parametreler = args[0].ToString() + " " + args[1].ToString() + " " + args[2].ToString(); 

            string[] arrParam = Parametreler.Split('-');

            if (arrParam[0] == "1")
            {
                bool isKartEkle = KartIslem.KartYap(Convert.ToInt32(arrParam[1].ToString()), arrParam[2].ToString(), arrParam[3].ToString(), arrParam[4].ToString(), "Kart", Convert.ToDateTime(arrParam[5].ToString()), Convert.ToDateTime( arrParam[6].ToString()));
                if(isKartEkle == true)
                    MessageBox.Show("Kart başarıyla yapıldı");
                else
                    MessageBox.Show("Kart yapılamadı");
                
            }
            else if (arrParam[0] == "2")
            {
                bool isKartEkle = KartIslem.KartEkYap(Convert.ToInt32(arrParam[1].ToString()), arrParam[2].ToString(), arrParam[3].ToString(), arrParam[4].ToString(), "Ek Kart", Convert.ToDateTime(arrParam[5].ToString()), Convert.ToDateTime( arrParam[6].ToString()));
                if(isKartEkle == true)
                    MessageBox.Show("Ek Kart başarıyla yapıldı");
                else
                    MessageBox.Show("Ek Kart yapılamadı");

            }
            else if (arrParam[0] == "3")
            {
                string KartBilgileri = KartIslem.KartOku(Convert.ToInt32(arrParam[1].ToString()), arrParam[2].ToString());
                if (KartBilgileri != "")
                    MessageBox.Show("Kart Bilgileri : " + KartBilgileri);
                else
                    MessageBox.Show("Kart okunamadı");

            }
        }
    }
}
