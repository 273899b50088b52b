/*
 * Runs the built kiosk program as a separate dotnet process and checks its exit code and the bytes
 * it sends to a printer port. Print makes a socat pseudo-terminal that copies whatever is written
 * to it into a file, runs the program on it through Run and returns those bytes. AssertInOrder
 * then looks for the expected ESC/POS commands and code page 949 text, in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace csKioskRollPrt.Tests
{
    public class SlipTests
    {
        private static readonly string[] jMents = { "홍길동님", "진료과: 내과", "2026-12-14" };

        static SlipTests()
        {
            // Code page 949 used by Cp949 is only available after this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        [Fact]
        public void QRcodePrintsTheQrSlip()
        {
            (int exitCode, byte[] slip) = Print("QRcode");

            Assert.Equal(0, exitCode);
            // The 9, 0 is the QR store length, which the stub computes as payload bytes plus 3, so
            // it expects a 6-byte payload.
            AssertInOrder(slip, new byte[] { 0x1B, (byte)'@' }, Cp949("[Kim]\n"), Cp949("- 접수/수납용 QRCode -\n"),
                new byte[] { 0x1D, (byte)'(', (byte)'k', 9, 0, 0x31, 0x50, 0x30 }, Cp949("12345\n"),
                Cp949(jMents[0]), Cp949(jMents[1]), Cp949(jMents[2]), new byte[] { 0x1D, (byte)'V', 0 });
        }

        [Fact]
        public void BarcodePrintsTheBarcodeSlip()
        {
            (int exitCode, byte[] slip) = Print("Barcode");

            Assert.Equal(0, exitCode);
            // Type 69 is CODE39 and 5 is the length of the data "12345".
            AssertInOrder(slip, new byte[] { 0x1B, (byte)'@' }, Cp949("[Kim]\n"), Cp949("- 접수/수납용 BarCode -\n"),
                new byte[] { 0x1D, (byte)'k', 69, 5 }, Cp949("12345"),
                Cp949(jMents[0]), Cp949(jMents[1]), Cp949(jMents[2]), new byte[] { 0x1D, (byte)'V', 0 });
        }

        [Fact]
        public void MainExitsWithOneOnItsErrors()
        {
            (int exitCode, string output) = Run("QRcode", "Kim_12345", "/tmp/kiosk-printer", "9600");
            // With only four arguments the program is expected to print an index-out-of-range
            // message and exit with 1.
            Assert.Equal(1, exitCode);
            Assert.Contains(new IndexOutOfRangeException().Message, output);

            Assert.Equal(1, Run("QRcode", "Kim_12345", "/tmp/kiosk-printer", "fast", "a", "b", "c").Item1);
            Assert.Equal(1, Run("QRcode", "Kim_12345", "/nonexistent/printer", "9600", "a", "b", "c").Item1);
            Assert.Equal(1, Print("Pdf417").Item1);
            // Data without the underscore is expected to fail.
            Assert.Equal(1, Print("QRcode", "Kim12345").Item1);
        }

        // Starts the program as the kiosk does and returns its exit code and console output.
        private static (int, string) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "csKioskRollPrt.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using Process process = Process.Start(start);
            // Reading all output before waiting keeps a full output pipe from blocking the child
            // process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return (process.ExitCode, output);
        }

        // Runs the program on a socat pty standing in for the printer; returns what reached it.
        private static (int, byte[]) Print(string codeGubun, string data = "Kim_12345")
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string port = Path.Combine(dir, "printer"), slip = Path.Combine(dir, "slip.bin");

            using Process socat = Process.Start("socat", $"-u pty,raw,echo=0,link={port} OPEN:{slip},creat");
            // Waits up to 5 seconds for socat to create the port link.
            SpinWait.SpinUntil(() => File.Exists(port), 5000);

            int exitCode = Run(codeGubun, data, port, "9600", jMents[0], jMents[1], jMents[2]).Item1;

            // Gives socat time to copy the last bytes into the file before it is killed.
            Thread.Sleep(300);
            socat.Kill();
            socat.WaitForExit();

            return (exitCode, File.ReadAllBytes(slip));
        }

        private static byte[] Cp949(string text)
        {
            return Encoding.GetEncoding(949).GetBytes(text);
        }

        private static void AssertInOrder(byte[] slip, params byte[][] parts)
        {
            int at = 0;
            foreach (byte[] part in parts)
            {
                // Each part is searched only after the end of the previous match, so parts at 0 (2
                // bytes) and then 5 set the search start to 2 and then past the second part.
                int found = slip.AsSpan(at).IndexOf(part);
                Assert.True(found >= 0, "missing after byte " + at + ": " + BitConverter.ToString(part));
                at += found + part.Length;
            }
        }
    }
}
