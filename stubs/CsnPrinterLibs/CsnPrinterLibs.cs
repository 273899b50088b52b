// Stand-in for the receipt printer maker's SDK (CsnPrinterLibs), which is not available here.
// It holds only the members that csKioskRollPrt calls: each opens, selects or closes a serial
// port, or writes the ESC/POS command bytes of its step to the current port.
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace CsnPrinterLibs
{
    public static class CsnPrinterLibs
    {
        private const byte ESC = 0x1B, GS = 0x1D;

        private static readonly Dictionary<int, SerialPort> ports = new Dictionary<int, SerialPort>();
        private static int lastHandle;
        private static SerialPort current;

        static CsnPrinterLibs()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Opens the serial port and returns its handle, or 0 when it cannot be opened. Flow control
        /// 0-3 is none, XON/XOFF, RTS/CTS or both; parity 0-4 is none, odd, even, mark or space;
        /// stop bits 0-2 is one, two or one and a half.
        /// </summary>
        public static int Port_OpenCOMIO(string port, int baudRate, int flowControl, int parity, int dataBits, int stopBits)
        {
            SerialPort serialPort = new SerialPort(port, baudRate, (Parity)parity, dataBits, (StopBits)(stopBits + 1));
            serialPort.Handshake = (Handshake)flowControl;

            try
            {
                serialPort.Open();
            }
            catch (System.Exception)
            {
                return 0;
            }

            ports[++lastHandle] = serialPort;

            return lastHandle;
        }

        public static void Port_SetPort(int handle)
        {
            current = ports[handle];
        }

        public static void Port_ClosePort(int handle)
        {
            ports[handle].Close();
            ports.Remove(handle);
        }

        public static void Pos_Reset()
        {
            Write(ESC, (byte)'@');
        }

        /// <summary>
        /// Prints UTF-16 text in the Korean code page (language 5, the one the kiosk uses). Width and
        /// height are 0-7 magnifications, font 0 or 1, style bit 0 bold and bit 1 underline.
        /// </summary>
        public static void Pos_Text(byte[] text, int language, int x, int widthTimes, int heightTimes, int fontType, int fontStyle)
        {
            SetX(x);
            Write(GS, (byte)'!', (byte)(widthTimes << 4 | heightTimes), ESC, (byte)'M', (byte)fontType,
                ESC, (byte)'E', (byte)(fontStyle & 1), ESC, (byte)'-', (byte)(fontStyle >> 1 & 1));
            Write(Encoding.GetEncoding(949).GetBytes(Encoding.Unicode.GetString(text)));
        }

        public static void Pos_FeedLine()
        {
            Write(0x0A);
        }

        public static void Pos_Feed_N_Line(int lines)
        {
            Write(ESC, (byte)'d', (byte)lines);
        }

        /// <summary>0 left, 1 centre, 2 right.</summary>
        public static void Pos_Align(int align)
        {
            Write(ESC, (byte)'a', (byte)align);
        }

        /// <summary>
        /// Prints UTF-16 text as a QR code: model 1 or 2, module size 1-16 dots, error correction
        /// 1-4 for L, M, Q or H.
        /// </summary>
        public static void Pos_Qrcode(byte[] text, int model, int moduleSize, int errorCorrection)
        {
            byte[] data = Encoding.UTF8.GetBytes(Encoding.Unicode.GetString(text));
            int length = data.Length + 3;

            Write(GS, (byte)'(', (byte)'k', 4, 0, 0x31, 0x41, (byte)(0x30 + model), 0,
                GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x43, (byte)moduleSize,
                GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x45, (byte)(0x2F + errorCorrection),
                GS, (byte)'(', (byte)'k', (byte)length, (byte)(length >> 8), 0x31, 0x50, 0x30);
            Write(data);
            Write(GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x51, 0x30);
        }

        /// <summary>
        /// Prints a barcode of the ESC/POS system type (65-73; 69 is CODE39), with the human-readable
        /// text in font 0 or 1 at position 0 none, 1 above, 2 below or 3 both.
        /// </summary>
        public static void Pos_Barcode(string text, int type, int x, int unitWidth, int height, int hriFont, int hriPosition)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);

            SetX(x);
            Write(GS, (byte)'h', (byte)height, GS, (byte)'w', (byte)unitWidth,
                GS, (byte)'f', (byte)hriFont, GS, (byte)'H', (byte)hriPosition,
                GS, (byte)'k', (byte)type, (byte)data.Length);
            Write(data);
        }

        public static void Pos_FullCutPaper()
        {
            Write(GS, (byte)'V', 0);
        }

        // A negative x keeps the alignment set by Pos_Align; otherwise x is the dot position.
        private static void SetX(int x)
        {
            if (x >= 0)
            {
                Write(ESC, (byte)'$', (byte)x, (byte)(x >> 8));
            }
        }

        private static void Write(params byte[] bytes)
        {
            current.Write(bytes, 0, bytes.Length);
        }
    }
}
