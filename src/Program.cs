/*
 * Command-line program that prints one kiosk slip with a barcode or a QR code on a printer reached
 * over a serial port, and reports the outcome through the process exit code. Main takes seven
 * positional arguments: code kind, data, port name, port speed and three free-text lines. It
 * passes them to PrinterHelper.NewPrintQrBarCode, which opens the port, selects its handle, runs
 * PrintBarCodeNew or PrintQRCodeNew and closes the port. Both print methods split data on '_' into
 * a header title and a code payload, and send the same layout ending in a feed and a full cut.
 */
using CsnPrinterLibs;
using System;
using System.Text;

namespace csKioskRollPrt
{
    public static class Program
    {
        /// <summary>
        /// These fields are set once in Main and serve only to carry the arguments to
        /// PrinterHelper.
        /// </summary>
        private static string codeGubun;
        private static string datastring;
        private static string pport;
        private static int portspeed;
        private static string jment01;
        private static string jment02;
        private static string jment03;

        public static void Main(string[] args)
        {
            try
            {
                // Arguments are indexed before the speed is parsed. With fewer than seven entries
                // an index throws, the catch prints its message and exits 1, and the port is never
                // opened.
                codeGubun = args[0];
                datastring = args[1];
                pport = args[2];
                jment01 = args[4];
                jment02 = args[5];
                jment03 = args[6];

                // A speed that is not an integer, such as "9600baud", fails TryParse and exits 1
                // without touching the printer.
                if (Int32.TryParse(args[3], out portspeed))
                {
                    PrinterHelper printerHelper = new PrinterHelper();

                    bool printed = printerHelper.NewPrintQrBarCode(codeGubun, datastring, pport, portspeed,jment01,jment02,jment03);

                    // Exit code 0 only when a slip was printed.
                    Environment.Exit(printed ? 0 : 1);
                }
                else
                {
                    Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }
        }
    }

    public class PrinterHelper
    {
        private int handle;      //프린터 연결 핸들 변수

        /// <summary>
        /// Returns true only when a print method finished without throwing. The code kind is
        /// matched case-sensitively, so "barcode" falls to default.
        /// </summary>
        public bool NewPrintQrBarCode(string codeGubun, string data, string port, int portSpeed, string jMent01, string jMent02, string jMent03 = "")
        {
            // The port is opened before codeGubun is checked, so an unknown code still opens it,
            // and then closes it again, as an exception thrown while printing does.
            handle = CsnPrinterLibs.CsnPrinterLibs.Port_OpenCOMIO(port, portSpeed, 0, 0, 8, 0);

            try
            {
                switch (codeGubun)
                {
                    case "Barcode":

                        // A zero handle means the open failed. The case then breaks to the final
                        // return false without printing or closing.
                        if (handle != 0)
                        {
                            CsnPrinterLibs.CsnPrinterLibs.Port_SetPort(handle);     //현재 사용하는 핸들을 선언.

                            // Port_SetPort must come first, because the print methods take no
                            // handle and write to the port selected here.
                            PrintBarCodeNew(data,jMent01,jMent02,jMent03);
                            CsnPrinterLibs.CsnPrinterLibs.Port_ClosePort(handle);

                            return true;
                        }

                        break;

                    case "QRcode":

                        if (handle != 0)
                        {
                            CsnPrinterLibs.CsnPrinterLibs.Port_SetPort(handle);     //현재 사용하는 핸들을 선언.

                            PrintQRCodeNew(data, jMent01, jMent02, jMent03);
                            CsnPrinterLibs.CsnPrinterLibs.Port_ClosePort(handle);

                            return true;
                        }

                        break;

                    // Main exits with 1 when this returns false.
                    default:
                        if (handle != 0)
                        {
                            CsnPrinterLibs.CsnPrinterLibs.Port_ClosePort(handle);
                        }

                        return false;

                }

                // This is reached only when the open failed for "Barcode" or "QRcode".
                return false;
            }
            catch (Exception)
            {
                // An exception from either print method ends here, such as data without '_', so
                // malformed input yields false instead of crashing.
                CsnPrinterLibs.CsnPrinterLibs.Port_ClosePort(handle);
                return false;
            }
        }

        public void PrintQRCodeNew(string data, string jMent01, string jMent02, string jMent03 = "")
        {
            // Data is split on every '_'. "Kim_A123" gives title "Kim" and payload "A123", while
            // "A_B_C" drops "C". Without '_', the header still prints before stringArray[1] throws
            // below.
            string[] stringArray = data.Split('_');

            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

            // Text reaches the printer as UTF-16 bytes from Encoding.Unicode.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("[" + stringArray[0] + "]\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("- 접수/수납용 QRCode -\n"), 5, -2, 0,0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            // Nothing resets the printer between Pos_Align(1) and the cut, so whatever alignment
            // it sets also applies to the code and to every text line after it.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Align(1);

            // The payload is UTF-16 encoded and carries a trailing newline, so those bytes are
            // what the QR code holds.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Qrcode(Encoding.Unicode.GetBytes(stringArray[1] + "\n"), 1, 9, 4);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            // Each free-text line prints even when it is empty, which leaves a blank line.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent01 + "\n"), 5, -2, 0, 0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent02 + "\n"), 5, -2, 0, 0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent03 + "\n"), 5, -2, 0, 0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("병원 방문시 위 QR코드로\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("접수/수납을 빠르게 진행할 수 있으니\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("사전에 준비하시기 바랍니다.\n"), 5, -2, 0,0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("※ 단, 해당 QR코드는 키오스크를 통해서만\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("※ 사용가능합니다.\n"), 5, -2, 0,0, 0, 0);

            // Feeds five lines, cuts the slip, then resets the printer for the next job.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Feed_N_Line(5);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FullCutPaper();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

        }

        /// <summary>
        /// Uses the same layout as PrintQRCodeNew with only the code call and the wording changed,
        /// so layout edits belong in both methods.
        /// </summary>
        public void PrintBarCodeNew(string data, string jMent01, string jMent02, string jMent03 = "")
        {
            string[] stringArray = data.Split('_');

            // The payload is read before anything prints, so data without '_' throws before any
            // bytes reach the printer, unlike the QR path.
            var barCode = stringArray[1];

            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("[" + stringArray[0] + "]\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("- 접수/수납용 BarCode -\n"), 5, -2, 0, 0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Align(1);

            // Unlike the QR payload, the barcode value is passed as a string, not as UTF-16 bytes.
            CsnPrinterLibs.CsnPrinterLibs.Pos_Barcode(barCode, 69, -2, 3, 96, 0, 2);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent01 + "\n"), 5, -2, 0, 0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent02 + "\n"), 5, -2, 0, 0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes(jMent03 + "\n"), 5, -2, 0, 0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("병원 방문시 위 바코드로\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("접수/수납을 빠르게 진행할 수 있으니\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("사전에 준비하시기 바랍니다.\n"), 5, -2, 0,0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FeedLine();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("※ 단, 해당 바코드는 키오스크를 통해서만\n"), 5, -2, 0,0, 0, 0);
            CsnPrinterLibs.CsnPrinterLibs.Pos_Text(Encoding.Unicode.GetBytes("※ 사용가능합니다.\n"), 5, -2, 0,0, 0, 0);

            CsnPrinterLibs.CsnPrinterLibs.Pos_Feed_N_Line(5);

            CsnPrinterLibs.CsnPrinterLibs.Pos_FullCutPaper();

            CsnPrinterLibs.CsnPrinterLibs.Pos_Reset();

        }
    }
}
