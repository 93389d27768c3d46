using System.Threading;
using System.IO.Ports;
using System.IO;
using System;
using System.Text;
using Microsoft.SPOT;

namespace abstractState
{
    /// <summary>
    /// Serial console on COM1 at 115200 8N1. Incoming lines framed by STX and ETX are queued as
    /// BTConsole records, and outgoing lines are sent only while BTSend is true.
    /// </summary>
    public class BTConsole
    {
        private static SerialPort consolePort = new SerialPort("COM1", 115200, Parity.None, 8, StopBits.One);
        /// <summary>
        /// One shared record is reused for every enqueue. This relies on StructQueue.Enqueue
        /// copying byteArray into its own slot.
        /// </summary>
        private static StructQueue.qStruct qS = new StructQueue.qStruct();

        public static bool BTSend = true;

        private static StringBuilder uploadStartComment = new StringBuilder(128);
        private static StringBuilder sbUploadSuccessful = new StringBuilder("File Upload Successful");
        private static StringBuilder sbUploadFailed = new StringBuilder("File Upload Failed");

        private static StringBuilder uploadStartPrefix = new StringBuilder(128);
        private static StringBuilder uploadPrefix2 = new StringBuilder(128);
        private static FileStream uploadFile;
        public static MemoryStream DataMemoryStream = new MemoryStream();
        public static byte[] DataArray = new byte[0];
        private static int uploadFileLength = 0;
        private static int maxFileSize = 524288;
        private static Object BTLock = new Object();

        #region Strings
        private static StringBuilder sbWaiting = new StringBuilder("Waiting 30 seconds. Setup your PC to receive a file using XModem-1K protocol");
        private static StringBuilder sbDoneWaitingWhole = new StringBuilder("Starting XMODEM whole file upload");
        private static StringBuilder sbDoneWaitingPieces = new StringBuilder("Starting XMODEM file upload in pieces");
        #endregion
        #region byte and stringBuilder buffers
        private static StringBuilder sbTemp = new StringBuilder(512);
        private static byte[] byteTemp = new byte[1024];
        private static byte[] consolePortReadBytes = new byte[64];
        private static byte[] consolePortInBytes = new byte[16];
        private static byte[] header = UTF8Encoding.UTF8.GetBytes("CON");
        private static byte[] message = new byte[256];
        /// <summary>
        /// Frame delimiters: 0x24 starts a message and 0x0a (line feed) ends it. The STX byte is
        /// kept as the first byte of the queued payload.
        /// </summary>
        private static byte STX = 0x24;
        private static byte ETX = 0x0a;
        private static int messageNum = 0;
        private static int consolePortBytesToRead = 0;
        private static int consolePortInBytesIndex = 0;

        #endregion

        private static Object consoleLock = new Object();

        public static void OpenConsolePort()
        {
            if (!consolePort.IsOpen)
                consolePort.Open();
            consolePort.DiscardInBuffer();
            consolePort.DiscardOutBuffer();
            // Each call adds another handler instance, so calling this twice without
            // detachEventHandler delivers every byte twice.
            consolePort.DataReceived += new SerialDataReceivedEventHandler(consolePortDataReceived);
            // Sized to StructQueue.byteArrayWidth so Enqueue's Array.Copy of the whole array fits
            // the queue slot exactly.
            qS.byteArray = new byte[StructQueue.byteArrayWidth];
        }

        public static void detachEventHandler()
        {
            consolePort.DataReceived -= new SerialDataReceivedEventHandler(consolePortDataReceived);
        }

        /// <summary>
        /// Opens the file, announces a 30 second wait, then chooses whole or piece upload by
        /// comparing the length with maxFileSize (524288). Each announcement is also queued as a
        /// BTConsole record.
        /// </summary>
        public static void uploadDataFile(StringBuilder uploadFileName)
        {
            Debug.Print("Starting uploadDataFile");
            uploadFile = new FileStream(uploadFileName.ToString(), FileMode.Open, FileAccess.Read);
            //need file length before we can tell XModem protocol
            //how many bytes to handshake on
            uploadFileLength = (int)uploadFile.Length;

            SendLine(sbWaiting);
            qS.timeStamp = DateTime.Now;
            qS.state = Program.CurrentState;
            qS.qRecordType = StructQueue.QRecordType.BTConsole;

            // The record's bytes are shared with the receive handler, so they are cleared, filled
            // and queued under BTLock, as the handler does. Copies sbWaiting.Length bytes, which
            // matches the UTF-8 byte count only for ASCII text.
            lock (BTLock)
            {
                Array.Clear(qS.byteArray, 0, qS.byteArray.Length);
                Array.Copy(UTF8Encoding.UTF8.GetBytes(sbWaiting.ToString()), qS.byteArray, sbWaiting.Length);
                Program.sQueue.Enqueue(qS);
            }
            // Blocks the calling thread for 30 seconds so the operator can start the receiver on
            // the PC.
            Thread.Sleep(30000);
            qS.timeStamp = DateTime.Now;
            qS.state = Program.CurrentState;
            qS.qRecordType = StructQueue.QRecordType.BTConsole;

            // A file of exactly 524288 bytes or more goes to the pieces path. Below that the whole
            // file is read into DataArray.
            if (uploadFileLength < maxFileSize)
            {

                DataArray = new byte[uploadFileLength];
                uploadFile.Read(DataArray, 0, uploadFileLength);

                SendLine(sbDoneWaitingWhole);
                lock (BTLock)
                {
                    Array.Clear(qS.byteArray, 0, qS.byteArray.Length);
                    Array.Copy(UTF8Encoding.UTF8.GetBytes(sbDoneWaitingWhole.ToString()), qS.byteArray, sbDoneWaitingWhole.Length);
                    Program.sQueue.Enqueue(qS);
                }
                SendFileWhole();
            }
            else
            {
                SendLine(sbDoneWaitingPieces);
                lock (BTLock)
                {
                    Array.Clear(qS.byteArray, 0, qS.byteArray.Length);
                    Array.Copy(UTF8Encoding.UTF8.GetBytes(sbDoneWaitingPieces.ToString()), qS.byteArray, sbDoneWaitingPieces.Length);
                    Program.sQueue.Enqueue(qS);
                }
                SendFilePieces();
            }
            uploadFile.Close();
            // Zeroes the buffer contents but keeps the array, so DataArray still holds a buffer of
            // the last whole-upload length.
            Array.Clear(DataArray, 0, DataArray.Length);
        }

        /// <summary>
        /// Appends CR LF and writes up to the first zero byte in byteTemp. The text plus CR LF must
        /// stay under 1024 bytes: a 1024-byte line leaves no zero, IndexOf returns -1, and Write
        /// gets a negative count.
        /// </summary>
        public static void SendLine(StringBuilder sbLineToSend)
        {
            lock (BTLock)
            {
                if (BTSend)
                {
                    sbTemp.Clear();
                    sbTemp.Append(sbLineToSend);
                    sbTemp.Append('\r');
                    sbTemp.Append('\n');
                    // Clearing is required because the write length comes from the first zero byte,
                    // and leftovers from a longer earlier line would otherwise be sent.
                    Array.Clear(byteTemp, 0, byteTemp.Length);
                    Array.Copy(UTF8Encoding.UTF8.GetBytes(sbTemp.ToString()), byteTemp, sbTemp.Length);
                    consolePort.Write(byteTemp, 0, Array.IndexOf(byteTemp, (byte)0));
                }
            }
        }

        public static void CloseConsolePort()
        {
            consolePort.Close();
        }

        /// <summary>
        /// Reassembles frames one byte at a time across events. consolePortInBytesIndex carries
        /// over between calls, so a frame may arrive split over several reads.
        /// </summary>
        private static void consolePortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The read buffer starts at 64 bytes and grows to hold every pending byte, so one read
            // takes them all; the event is raised again only when new bytes arrive.
            consolePortBytesToRead = consolePort.BytesToRead;
            if (consolePortBytesToRead > consolePortReadBytes.Length)
                consolePortReadBytes = new byte[consolePortBytesToRead];
            try
            {
                consolePort.Read(consolePortReadBytes, 0, consolePortBytesToRead);
            }
            catch
            { Debug.Print("Console Read Exception"); }
            for (int i = 0; i < consolePortBytesToRead; i++)
            {
                consolePortInBytes[consolePortInBytesIndex] = consolePortReadBytes[i];
                // Bytes before STX are dropped. The slot 0 write above is overwritten on the next
                // byte unless that byte was STX.
                if (consolePortInBytesIndex == 0)
                {
                    if (consolePortInBytes[0] == STX)
                    {
                        consolePortInBytesIndex++;
                    }
                }
                else
                {
                    if (consolePortInBytes[consolePortInBytesIndex] == ETX)
                    {
                        // The record and sbTemp are shared with uploadDataFile and SendLine, which
                        // take the same lock.
                        lock (BTLock)
                        {
                            Array.Clear(qS.byteArray, 0, qS.byteArray.Length);
                            // Copies STX and the payload but not the ETX. For example "$GETDIR\n"
                            // queues the 7 bytes "$GETDIR".
                            Array.Copy(consolePortInBytes, qS.byteArray, consolePortInBytesIndex);
                            qS.timeStamp = DateTime.Now;
                            qS.state = Program.CurrentState;
                            qS.qRecordType = StructQueue.QRecordType.BTConsole;
                            Program.sQueue.Enqueue(qS);

                            sbTemp.Clear();
                            sbTemp.Append(UTF8Encoding.UTF8.GetChars(consolePortInBytes));
                            Debug.Print(sbTemp.ToString());
                        }
                        consolePortInBytesIndex = 0;
                        messageNum++;
                        Array.Clear(consolePortInBytes, 0, consolePortInBytes.Length);
                        Array.Clear(consolePortReadBytes, 0, consolePortReadBytes.Length);
                    }
                    else
                    {
                        // Frames longer than 15 bytes before ETX are discarded whole, and the
                        // receiver then waits for a new STX.
                        if (consolePortInBytesIndex < consolePortInBytes.Length - 1)
                            consolePortInBytesIndex++;
                        else
                        {
                            consolePortInBytesIndex = 0;
                            Array.Clear(consolePortInBytes, 0, consolePortInBytes.Length);
                        }
                    }
                }
            }
        }

        public static void ReceiveFileWhole()
        {

        }

        /// <summary>
        /// Sends DataArray to the PC over XMODEM-1K; true when the receiver acknowledged the end.
        /// </summary>
        public static bool SendFileWhole()
        {
            int i = 0;
            bool retVal = xmodemStart();
            for (; retVal && i < DataArray.Length; i += xmBlockSize)
                retVal = xmodemSendBlock(DataArray, i, DataArray.Length);
            return xmodemFinish(retVal);
        }

        /// <summary>
        /// Reads the file in segments of maxFileSize bytes. Each loop seeks to the running offset,
        /// so sentLength must equal the file position where the next segment starts. For a
        /// 600000-byte file that is one read of 524288 and one of 75712. The segments go to the PC
        /// as one XMODEM-1K transfer, the block numbers running on from segment to segment.
        /// </summary>
        public static bool SendFilePieces()
        {
            int segmentSize = maxFileSize;
            int unsentLength = 0;
            int sentLength = 0;
            bool retVal = xmodemStart();

            while (retVal && sentLength < uploadFileLength)
            {
                unsentLength = uploadFileLength - sentLength;
                int sendSize;
                if (unsentLength >= segmentSize)
                {
                    sendSize = segmentSize;
                }
                else
                {
                    sendSize = unsentLength;
                }
                byte[] sendArray = new byte[sendSize];
                uploadFile.Seek(sentLength, SeekOrigin.Begin);
                uploadFile.Read(sendArray, 0, sendSize);
                for (int i = 0; retVal && i < sendSize; i += xmBlockSize)
                    retVal = xmodemSendBlock(sendArray, i, sendSize);
                sentLength += sendSize;
            }
            return xmodemFinish(retVal);
        }

        #region XMODEM-1K sender
        private const byte xmSTX = 0x02; // starts a 1024-byte block
        private const byte xmEOT = 0x04;
        private const byte xmACK = 0x06;
        private const byte xmNAK = 0x15;
        private const byte xmCAN = 0x18;
        private const byte xmCRC = 0x43; // 'C': the receiver asks for CRC-16 instead of the checksum
        private const byte xmPad = 0x1A;
        private const int xmBlockSize = 1024;
        private const int xmTries = 10;
        private const int xmTimeout = 10000; // ms of receiver silence that counts as a failed try
        private static byte[] xmPacket = new byte[xmBlockSize + 5];
        private static byte[] xmEnd = { xmEOT };
        private static byte[] xmCancel = { xmCAN, xmCAN };
        private static byte xmBlockNum;
        private static bool xmUseCRC;

        /// <summary>
        /// Takes the port from the command handler, so that it does not eat the receiver's answers,
        /// and waits for the receiver's 'C' or NAK.
        /// </summary>
        private static bool xmodemStart()
        {
            detachEventHandler();
            consolePort.ReadTimeout = xmTimeout;
            xmBlockNum = 1;
            for (int tries = 0; tries < 3; tries++)
            {
                int answer = xmodemRead();
                if (answer == xmCRC || answer == xmNAK)
                {
                    xmUseCRC = (answer == xmCRC);
                    return true;
                }
                if (answer == xmCAN)
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Sends the block of data that starts at offset, padded to 1024 bytes with 0x1A, until the
        /// receiver acknowledges it. CAN, or xmTries NAKs or silences, fail it.
        /// </summary>
        private static bool xmodemSendBlock(byte[] data, int offset, int length)
        {
            int count = Math.Min(xmBlockSize, length - offset);
            int check = 0;
            xmPacket[0] = xmSTX;
            xmPacket[1] = xmBlockNum;
            xmPacket[2] = (byte)(255 - xmBlockNum);
            Array.Copy(data, offset, xmPacket, 3, count);
            for (int i = 3 + count; i < xmBlockSize + 3; i++)
                xmPacket[i] = xmPad;
            for (int i = 3; i < xmBlockSize + 3; i++)
            {
                if (xmUseCRC)
                {
                    check ^= xmPacket[i] << 8;
                    for (int bit = 0; bit < 8; bit++)
                        check = ((check & 0x8000) != 0) ? ((check << 1) ^ 0x1021) & 0xFFFF : (check << 1) & 0xFFFF;
                }
                else
                    check = (check + xmPacket[i]) & 0xFF;
            }
            if (xmUseCRC)
            {
                xmPacket[xmBlockSize + 3] = (byte)(check >> 8);
                xmPacket[xmBlockSize + 4] = (byte)check;
            }
            else
                xmPacket[xmBlockSize + 3] = (byte)check;

            for (int tries = 0; tries < xmTries; tries++)
            {
                consolePort.DiscardInBuffer();
                consolePort.Write(xmPacket, 0, xmUseCRC ? xmBlockSize + 5 : xmBlockSize + 4);
                int answer = xmodemRead();
                if (answer == xmACK)
                {
                    xmBlockNum++;
                    return true;
                }
                if (answer == xmCAN)
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Ends the transfer: EOT until the receiver acknowledges it, or CAN after a failure. Then
        /// hands the port back to the command handler and sends the result to the console.
        /// </summary>
        private static bool xmodemFinish(bool sent)
        {
            bool acknowledged = false;
            for (int tries = 0; sent && !acknowledged && tries < xmTries; tries++)
            {
                consolePort.DiscardInBuffer();
                consolePort.Write(xmEnd, 0, 1);
                acknowledged = (xmodemRead() == xmACK);
            }
            if (!acknowledged)
                consolePort.Write(xmCancel, 0, 2);
            consolePort.DataReceived += new SerialDataReceivedEventHandler(consolePortDataReceived);
            SendLine(acknowledged ? sbUploadSuccessful : sbUploadFailed);
            return acknowledged;
        }

        /// <summary>
        /// The receiver's next byte, or -1 after xmTimeout ms of silence.
        /// </summary>
        private static int xmodemRead()
        {
            try
            {
                return consolePort.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }
        #endregion

    }
}
