/*
 * Writes tab-separated engineering rows to a time-named log file on the SD card and echoes each
 * row to the console through BTConsole.SendLine and to debug output. init builds the header from
 * ColumnNums, mounts the card and opens the file, which writes the header first. It then logs the
 * card's size and the settings of both PID controllers. writeToColumns takes either one free-text
 * value, or (column, value) pairs that it lays out in column order. The static buffers, loop
 * indices and timeNow are shared, and writeToColumns guards them with loggerLock; without a
 * mounted card, rows go only to the console and debug output, prefixed "No SD: ".
 */
using System.IO;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using System;
using System.Text;
using System.Threading;
using GHI.IO.Storage;
using Microsoft.SPOT.IO;

namespace abstractState
{
    public class EngrLogger
    {
        /// <summary>
        /// Header line built by init: every column name followed by a tab, then CR LF. openFile
        /// writes it as the file's first line, so init builds it before calling openFile.
        /// </summary>
        private static StringBuilder columnNames = new StringBuilder();
        /// <summary>
        /// Scratch text used by init, printVolInfo, getDirectory, quickWTC and the byte-array
        /// columns of writeToColumns; its contents last only until the next of these uses it.
        /// </summary>
        private static StringBuilder sbTemp = new StringBuilder(4 * 1024);
        /// <summary>
        /// The row being built; writeToColumns clears it on entry, then writes it to the card,
        /// sends it to the console and prints it.
        /// </summary>
        private static StringBuilder sbWrite = new StringBuilder(4 * 1024);
        /// <summary>
        /// getPrefix returns this builder itself, so each call overwrites the text that an earlier
        /// caller got.
        /// </summary>
        private static StringBuilder sbPrefix = new StringBuilder(4 * 1024);
        private static Object loggerLock = new Object();
        /// <summary>
        /// Byte copy of one row for the card write; a row's UTF-8 bytes must fit in these 4096
        /// bytes.
        /// </summary>
        private static byte[] writeArray = new byte[4 * 1024];
        private static byte[] lineEnd = UTF8Encoding.UTF8.GetBytes("\r\n");
        private static char token = '\t';
        /// <summary>
        /// Set by openFile and cleared by closeFile, so closeFile can be called when no file is
        /// open.
        /// </summary>
        private static bool fileOpen = false;
        /// <summary>
        /// True only after the card mounted in init; writeToColumns checks it before touching
        /// logFile.
        /// </summary>
        private static bool SDMounted = false;

        /// <summary>
        /// Fixes the column order of every row and indexes columnName. The number of each member is
        /// what a (column, value) pair must name; lastColumn (37) is the column count, not a
        /// column.
        /// </summary>
        public enum ColumnNums
        {
            dateTime,
            state,
            comment,
            pressure,
            bellowsPosition,
            batteryBusVolts,
            CTDTemp,
            CTDSalinity,
            LPS331Pressure,
            LPS331Temperature,
            SHT21Humidity,
            SHT21Temperature,
            FLBB,
            TOpt,
            TPhase,
            RPhase,
            NO3,
            pH,
            platformLPFVel,
            platformDiffVel,
            platformLPFAcc,
            pressureAverage,
            pressureVariance,
            PID_setPoint,
            PID_PV,
            PID_y1,
            PID_y2,
            PID_I,
            PID_v,
            PID_u,
            PID_uCPS,
            batteryBusAmps,
            Amps12V,
            Amps33V,
            debug,
            GPS,
            IModem,
            lastColumn
        }
        /// <summary>
        /// One header name per column, indexed by ColumnNums value, 37 entries.
        /// </summary>
        private static StringBuilder[] columnName = new StringBuilder[(int)ColumnNums.lastColumn];
        /// <summary>
        /// Loop state for writeToColumns, kept static and used only under loggerLock.
        /// </summary>
        private static int lastValueIndex = 0;
        private static int columnNum = 0;
        private static int valueNum = 0;
        private const int numFilesToGet = 10;
        /// <summary>
        /// Filled by getDirectory; the index is the File ID shown on the console.
        /// </summary>
        public static StringBuilder[] sbFileNames = new StringBuilder[numFilesToGet];
        /// <summary>
        /// Full path of the current log file, rebuilt by each openFile call.
        /// </summary>
        public static StringBuilder fileName = new StringBuilder(128);

        //SD CARD STUFF
        private static SDCard sdCard;
        public static VolumeInfo sdVol;


        /// <summary>
        /// Opened by openFile and written by writeToColumns only while SDMounted is true.
        /// </summary>
        private static FileStream logFile;
        /// <summary>
        /// Clock reading shared by writeToColumns, openFile and getPrefix.
        /// </summary>
        private static DateTime timeNow;

        /// <summary>
        /// Returns true only when the SD card mounted. Names are placed by enum value, so the order
        /// of the Append lines does not change the column order.
        /// </summary>
        public static bool init()
        {
            int i = 0;

            //AGREEMENT: ColumnNums.ColumName in this file is sacrosanct!
            //It will define colNum in the arrays passed into columns so that it
            //is easier to track, esp. as 1E and 1G cpfs become outdated and
            //code needs to be reset. No magic numbers!
            for (; i < (int)ColumnNums.lastColumn; i++)
                columnName[i] = new StringBuilder(32);
            columnName[(int)ColumnNums.dateTime].Append("Date\tTime");           //0
            columnName[(int)ColumnNums.state].Append("State");                   //1
            columnName[(int)ColumnNums.comment].Append("Comment");               //2
            columnName[(int)ColumnNums.pressure].Append("Pressure");             //3
            columnName[(int)ColumnNums.bellowsPosition].Append("Bel Pos");       //4
            columnName[(int)ColumnNums.batteryBusVolts].Append("Batt Volt");     //5
            columnName[(int)ColumnNums.GPS].Append("GPS");                       //35
            columnName[(int)ColumnNums.IModem].Append("Irid Modem");             //36
            columnName[(int)ColumnNums.LPS331Pressure].Append("LPS331 Press");   //8
            columnName[(int)ColumnNums.LPS331Temperature].Append("LPS311 Temp"); //9
            columnName[(int)ColumnNums.SHT21Humidity].Append("SHT21 Humid");     //10
            columnName[(int)ColumnNums.SHT21Temperature].Append("SHT21 Temp");   //11

            columnName[(int)ColumnNums.CTDTemp].Append("CTD Temp");              //6
            columnName[(int)ColumnNums.CTDSalinity].Append("CTD Sal");           //7
            columnName[(int)ColumnNums.FLBB].Append("FLBB");                     //12
            columnName[(int)ColumnNums.TOpt].Append("Topt");                     //13
            columnName[(int)ColumnNums.TPhase].Append("Tphase");                 //14
            columnName[(int)ColumnNums.RPhase].Append("Rphase");                 //15
            columnName[(int)ColumnNums.NO3].Append("NO3");                       //16
            columnName[(int)ColumnNums.pH].Append("pH");                         //17
            columnName[(int)ColumnNums.platformLPFVel].Append("LPF PVel");       //18
            columnName[(int)ColumnNums.platformDiffVel].Append("Diff PVel");     //19
            columnName[(int)ColumnNums.platformLPFAcc].Append("LPF PAcc");       //20

            columnName[(int)ColumnNums.pressureAverage].Append("Press Avg");     //21
            columnName[(int)ColumnNums.pressureVariance].Append("Press Var");    //22

            columnName[(int)ColumnNums.PID_setPoint].Append("PID SP");           //23
            columnName[(int)ColumnNums.PID_PV].Append("PID PV");                 //24
            columnName[(int)ColumnNums.PID_y1].Append("PID Y1");                 //25
            columnName[(int)ColumnNums.PID_y2].Append("PID Y2");                 //26
            columnName[(int)ColumnNums.PID_I].Append("PID I");                   //27
            columnName[(int)ColumnNums.PID_v].Append("PID v");                   //28
            columnName[(int)ColumnNums.PID_u].Append("PID u");                   //29
            columnName[(int)ColumnNums.PID_uCPS].Append("PID uCPS");             //30

            columnName[(int)ColumnNums.batteryBusAmps].Append("Batt Amps");      //31
            columnName[(int)ColumnNums.Amps12V].Append("12V Amps");              //32
            columnName[(int)ColumnNums.Amps33V].Append("3.3V Amps");             //33

            columnName[(int)ColumnNums.debug].Append("Debug");                   //34

            //this creates the text for the first line of the file and
            //pre-debugprint to the Command Window
            columnNames.Clear();
            // Walks columns 0 to 36 in order; "Date\tTime" gives dateTime two header fields to
            // match the date and time fields of a row.
            for (i = 0; i < (int)ColumnNums.lastColumn; i++)
            {
                columnNames.Append(columnName[i]);
                columnNames.Append("\t");
            }
            columnNames.Append("\r\n");

            for (i = 0; i < sbFileNames.Length; i++)
                sbFileNames[i] = new StringBuilder(128);//big filenames?

            #region SD thinger
            // Any exception while mounting leaves SDMounted false. init still logs the PID
            // settings, which then go only to the console and debug output with the "No SD: "
            // prefix.
            try
            {
                sdCard = new SDCard();
                sdCard.Mount();
                sdVol = new VolumeInfo("SD");
                SDMounted = true;
            }
            catch
            {
                SDMounted = false;
                sbTemp.Clear();
                sbTemp.Append("\r\n***Exception mounting SD card\r\n");
                Debug.Print(sbTemp.ToString());
                BTConsole.SendLine(sbTemp);
            }
            if (SDMounted)
            {
                // openFile needs sdVol, so it runs only after a successful mount; the file name
                // and volume sizes logged next land in the new file.
                openFile();
                sbTemp.Clear();
                sbTemp.Append("File Name = ");
                sbTemp.Append(fileName.ToString());
                // Monitor locks are reentrant, so holding loggerLock here while writeToColumns
                // takes it again does not block. Each one-value call writes date, time, state name
                // and the text.
                lock (loggerLock)
                {
                    writeToColumns(sbTemp);
                }
                sbTemp.Clear();
                sbTemp.Append("Volume Total Size:     ");
                sbTemp.Append(sdVol.TotalSize);
                lock (loggerLock)
                {
                    writeToColumns(sbTemp);
                }

                sbTemp.Clear();
                sbTemp.Append("Volume Free Space:     ");
                sbTemp.Append(sdVol.TotalFreeSpace);
                lock (loggerLock)
                {
                    writeToColumns(sbTemp);
                }
            }
            #endregion

            // Each of the following lines pairs one parameter, the value from Program.pVPID first
            // and the value from Program.PPID second.
            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID K = ");
            sbTemp.Append(Program.pVPID.K.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.K.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID Ti = ");
            sbTemp.Append(Program.pVPID.Ti.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.Ti.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID Td = ");
            sbTemp.Append(Program.pVPID.Td.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.Td.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID Tf = ");
            sbTemp.Append(Program.pVPID.Tf.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.Tf.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID Tt = ");
            sbTemp.Append(Program.pVPID.Tt.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.Tt.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID B = ");
            sbTemp.Append(Program.pVPID.B.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.B.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID uLow = ");
            sbTemp.Append(Program.pVPID.uLow.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.uLow.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID uHigh = ");
            sbTemp.Append(Program.pVPID.uHigh.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.uHigh.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("PlatVel/Pressure PID h = ");
            sbTemp.Append(Program.pVPID.h.ToString());
            sbTemp.Append("  ");
            sbTemp.Append(Program.PPID.h.ToString());
            lock (loggerLock)
            {
                writeToColumns(sbTemp);
            }


            if (SDMounted)
                return true;
            else
                return false;
        }

        /// <summary>
        /// With one value, writes date, time, current state name and that value. Otherwise the
        /// values are (column number, value) pairs; each column from 0 to 36 takes the first pair
        /// that names it and then a tab, so an unnamed column stays empty. Example: (3, 12.5) gives
        /// three empty fields, then "12.500000", then 33 more tabs.
        /// </summary>
        public static void writeToColumns(params object[] values)
        {
            lock (loggerLock)
            {
                timeNow = DateTime.Now;
                sbWrite.Clear();

                if (values.Length == 1)
                {
                    //This is for the cases in which an entire row will be written
                    //to a single colNum. To position to that colNum, comments
                    //will be put at the beginning of this string
                    sbWrite.Append(timeNow.ToString("dd-MMM-yyyy"));
                    sbWrite.Append(token);
                    sbWrite.Append(timeNow.ToString("HH:mm:ss.fff"));
                    sbWrite.Append(token);
                    sbWrite.Append(Program.cpfState[(int)Program.CurrentState].stateName);
                    sbWrite.Append(token);
                    sbWrite.Append(values[0]);
                }

                else
                {
                    // valueNum stops before the last index, so valueNum + 1 always exists; with an
                    // odd count the final value has no partner and is skipped.
                    lastValueIndex = values.Length - 1;
                    for (columnNum = 0; columnNum < (int)ColumnNums.lastColumn; columnNum++)
                    {
                        for (valueNum = 0; valueNum < lastValueIndex; valueNum += 2)
                        {
                            // For the state column the pair's value is not read, and the current
                            // state's name is written instead; comment values are appended as
                            // given.
                            if ((int)values[valueNum] == columnNum)
                            {
                                // The dateTime value must be a DateTime. It replaces the clock
                                // reading taken on entry and fills two fields, date and time.
                                if (columnNum == (int)ColumnNums.dateTime)
                                {
                                    timeNow = (DateTime)values[valueNum + 1];
                                    sbWrite.Append(timeNow.ToString("dd-MMM-yyyy"));
                                    sbWrite.Append(token);
                                    sbWrite.Append(timeNow.ToString("HH:mm:ss.fff"));
                                }
                                else if (columnNum == (int)ColumnNums.state)
                                    sbWrite.Append(Program.cpfState[(int)Program.CurrentState].stateName);
                                else if (columnNum == (int)ColumnNums.comment)
                                    sbWrite.Append(values[valueNum + 1]);
                                else if (columnNum == (int)ColumnNums.CTDSalinity
                                    || columnNum == (int)ColumnNums.TOpt
                                    || columnNum == (int)ColumnNums.IModem
                                    || columnNum == (int)ColumnNums.GPS
                                    || columnNum == (int)ColumnNums.FLBB
                                    )
                                {
                                    // These columns carry byte arrays of text. CR and LF become
                                    // spaces so the text stays in one row; only those two
                                    // characters are replaced.
                                    sbTemp.Clear();
                                    sbTemp.Append(UTF8Encoding.UTF8.GetChars((byte[])values[valueNum + 1]));
                                    sbTemp.Replace('\r', ' ');
                                    sbTemp.Replace('\n', ' ');
                                    sbWrite.Append(sbTemp);
                                }
                                else
                                    sbWrite.Append(((Double)values[valueNum + 1]).ToString("f6"));
                                // Stops at the first pair naming this column, so a repeated column
                                // number uses only its first value.
                                break;
                            }
                        }
                        // Every column, filled or not, ends with a tab, so a full row has a
                        // trailing tab.
                        sbWrite.Append(token);
                    }
                }

                #region SD thinger
                // The card write copies sbWrite.Length bytes, which equals the UTF-8 byte count
                // only for ASCII text.
                if (SDMounted)
                {
                    Array.Clear(writeArray, 0, writeArray.Length);
                    Array.Copy(UTF8Encoding.UTF8.GetBytes(sbWrite.ToString()), writeArray, sbWrite.Length);
                    logFile.Write(writeArray, 0, sbWrite.Length);
                    // Each row on the card is one line; the console and debug output get their own line ends.
                    logFile.Write(lineEnd, 0, lineEnd.Length);
                    // The firmware never closes the log, so each row is flushed to the card as it is written.
                    logFile.Flush();
                }
                else
                {
                    // Without a card, the row is rebuilt as "No SD: " followed by the row, using
                    // sbTemp, and is only sent to the console and printed.
                    sbTemp.Clear();
                    sbTemp.Append("No SD: ");
                    sbTemp.Append(sbWrite);
                    sbWrite.Clear();
                    sbWrite.Append(sbTemp);
                }
                #endregion
                // The console gets the row before CR and LF are replaced; SendLine adds its own CR
                // LF.
                BTConsole.SendLine(sbWrite);
                // These replacements change sbWrite itself after the card write and the console
                // send, so they affect only the debug print.
                sbWrite.Replace('\r', ' ');
                sbWrite.Replace('\n', ' ');
                Debug.Print(sbWrite.ToString());
            }
        }

        /// <summary>
        /// Logs the card's size and free space as comment-column pairs; sdVol exists only after a
        /// successful mount.
        /// </summary>
        private static void printVolInfo()
        {
            sbTemp.Clear();
            sbTemp.Append("Volume Total Size:     ");
            sbTemp.Append(sdVol.TotalSize);
            lock (loggerLock)
            {
                writeToColumns(ColumnNums.comment, sbTemp);
            }

            sbTemp.Clear();
            sbTemp.Append("Volume Free Space:     ");
            sbTemp.Append(sdVol.TotalFreeSpace);
            lock (loggerLock)
            {
                writeToColumns(ColumnNums.comment, sbTemp);
            }
        }

        /// <summary>
        /// Shows up to the last 10 entries of the card's root listing, with File IDs counting down
        /// from 9. Example: with 15 files, j runs from 5 to 14 and file 14 gets ID 0. With 3 files,
        /// IDs 9, 8 and 7 are filled and slots 0 to 6 keep their earlier names.
        /// </summary>
        public static void getDirectory()
        {
            int i = numFilesToGet - 1;
            string[] files = Directory.GetFiles(sdVol.RootDirectory);

            sbTemp.Clear();
            sbTemp.Append("Processing GETDIR Console message");

            // Logged as a one-value row, like other free text.
            writeToColumns(new object[] { sbTemp });
            for (int j = Math.Max(0, files.Length - numFilesToGet); j < files.Length; j++)
            {
                FileInfo fileInfo = new FileInfo(files[j]);
                sbFileNames[i].Clear();
                sbFileNames[i].Append(files[j]);
                sbTemp.Clear();
                sbTemp.Append("File ID = " + i.ToString()
                    + " File Name = " + sbFileNames[i]
                    + "  Creation Date = " + fileInfo.CreationTime
                    + "  Length = " + fileInfo.Length.ToString()
                    + "  FileNum = " + j.ToString()
                    );
                Debug.Print(sbTemp.ToString());
                // AppendLine adds a line end before SendLine adds its own CR LF.
                sbTemp.AppendLine();
                BTConsole.SendLine(sbTemp);
                i--;
            }

        }

        /// <summary>
        /// Closes the log only when one is open, and always leaves fileOpen false.
        /// </summary>
        public static void closeFile()
        {
            if(fileOpen)
                logFile.Close();
            fileOpen = false;
        }

        /// <summary>
        /// Closes any open log, then opens a file in the card's root named
        /// Year-Month-DayTHour-Minute-Second from the clock, with no zero-padding. OpenOrCreate
        /// opens a file of the same name at its start instead of failing.
        /// </summary>
        public static void openFile()
        {
            if (fileOpen)
                closeFile();

            timeNow = DateTime.Now;
            fileName.Clear();
            fileName.Append(sdVol.RootDirectory);
            fileName.Append(Path.DirectorySeparatorChar);
            fileName.Append(timeNow.Year);
            fileName.Append(@"-");
            fileName.Append(timeNow.Month);
            fileName.Append(@"-");
            fileName.Append(timeNow.Day);
            fileName.Append(@"T");
            fileName.Append(timeNow.Hour);
            fileName.Append(@"-");
            fileName.Append(timeNow.Minute);
            fileName.Append(@"-");
            fileName.Append(timeNow.Second);
            logFile = new FileStream
                (fileName.ToString()
                , FileMode.OpenOrCreate
                , FileAccess.Write
                );
            fileOpen = true;
            // Holds the caller for a second, so a following openFile reads a later clock second
            // for its name.
            Thread.Sleep(1000);
            lock (loggerLock)
            {
                // Writes columnNames.Length bytes, which matches the UTF-8 byte count because
                // every header name is ASCII.
                logFile.Write(UTF8Encoding.UTF8.GetBytes(columnNames.ToString()), 0, columnNames.Length);
            }
            //send columnNames to the BlueTooth Console
            BTConsole.SendLine(columnNames);
            //also echo them to debug output
            Debug.Print(columnNames.ToString());
        }

        public static void unMount()
        {
            // sdCard is created only in init, so init must have run first.
            sdCard.Unmount();
        }

        /// <summary>
        /// Builds date, time, state name and comment separated by tabs, like a one-value row but
        /// with a "MMM dd, yyyy" date. It returns the shared sbPrefix, so callers copy it before
        /// calling again.
        /// </summary>
        public static StringBuilder getPrefix(StringBuilder comment)
        {
            timeNow = DateTime.Now;
            sbPrefix.Clear();
            sbPrefix.Append(timeNow.ToString("MMM dd, yyyy"));
            sbPrefix.Append(token);
            sbPrefix.Append(timeNow.ToString("HH:mm:ss.fff"));
            sbPrefix.Append(token);
            sbPrefix.Append(Program.cpfState[(int)Program.CurrentState].stateName);
            sbPrefix.Append(token);
            sbPrefix.Append(comment);
            return sbPrefix;
        }

        /// <summary>
        /// Uses the shared sbTemp under the logger's lock, as writeToColumns does.
        /// </summary>
        public static void quickWTC(string message)
        {
            lock (loggerLock)
            {
                sbTemp.Clear();
                sbTemp.Append(message);
                writeToColumns(sbTemp);
                sbTemp.Clear();
            }
        }
    }

}
