/*
 * Fills the static mission settings that the rest of the program reads: recovery mode, park sample
 * period, and the descend and ascend pressure tables. createMission builds one of two built-in
 * missions in code, and loadMissionFromSD replaces the same statics with a FullMission
 * deserialized from a file on the SD card. upMission writes every setting and table row to the
 * engineering log, so one of the other two must have run first or the tables are null.
 */
using System;
using System.IO;
using System.Text;


namespace abstractState
{
  /// <summary>
  /// All the missions pre-programmed. Mission names start with a "mission" for easier parsing. 
  /// </summary>
  public class Mission
  {
    /// <summary>
    /// Each value selects a branch in createMission; any other value matches no case and leaves the
    /// statics unchanged.
    /// </summary>
    public enum Missions
    {
      mission60mHold8 = 0,
      mission60mNoHold
    }

    /// <summary>
    /// Starts true; both built-in missions and a loaded file overwrite it.
    /// </summary>
    public static bool recoveryMode = true;
    public static PressureTable[] descendTable;
    public static PressureTable[] ascendTable;
    public static TimeSpan parkSamplePeriod;
    /// <summary>
    /// Opened and closed inside loadMissionFromSD only.
    /// </summary>
    private static FileStream missionFile;
    
    public static void createMission(Mission.Missions missionNum)
    {
      // Running pressure for the ascent table, stepped down once per row.
      float p=0;
      int i;

      switch (missionNum)
      {
         case Mission.Missions.mission60mHold8:
          descendTable = new PressureTable[1];
          ascendTable = new PressureTable[19];
          recoveryMode = true;
          parkSamplePeriod = new TimeSpan(0, 1, 0);//a park sample every minute

          descendTable = new PressureTable[1];
          descendTable[0].pressure = 60;
          descendTable[0].PV = .1f;
          descendTable[0].parkTime = new TimeSpan(0, 2, 0);
          descendTable[0].sampleList = 7;

          // Pressures fall by 5 while above 20, giving 60, 55, …, 25 at indexes 0 to 7, then by 2
          // from 20, giving 20, 18, …, 0 at indexes 8 to 18, which fills all 19 rows.
          p = 60;
          for (i = 0; i < ascendTable.Length; i++)
          {
            if (p > 20)
            {
              ascendTable[i].pressure = p;
              ascendTable[i].parkTime = new TimeSpan(0,0, 0);
              p = p - 5;
            }
            else
            {
              ascendTable[i].pressure = p;
              // 8 falls at index 14, so only that stop holds for 2 minutes; every other ascent
              // stop has zero park time.
              if (p == 8)
                ascendTable[i].parkTime = new TimeSpan(0, 2, 0);
              else
                ascendTable[i].parkTime = new TimeSpan(0, 0, 0);
              p = p - 2;
            }
            ascendTable[i].PV = .1f;          
            ascendTable[i].sampleList = 7;
          }
          break;

         case Mission.Missions.mission60mNoHold:
          descendTable = new PressureTable[1];
          ascendTable = new PressureTable[19];
          recoveryMode = true;
          parkSamplePeriod = new TimeSpan(0, 1, 0);//a park sample every minute

          descendTable = new PressureTable[1];
          descendTable[0].pressure = 60;
          descendTable[0].PV = .1f;
          // A 5-minute park at 60, against 2 minutes in mission60mHold8.
          descendTable[0].parkTime = new TimeSpan(0, 5, 0);
          descendTable[0].sampleList = 7;

          // Same 19 pressures as the hold mission, ending at 0, but no ascent stop holds.
          p = 60;
          for (i = 0; i < ascendTable.Length; i++)
          {
            if (p > 20)
            {
              ascendTable[i].pressure = p;
              p = p - 5;
            }
            else
            {
              ascendTable[i].pressure = p;
              p = p - 2;
            }
            ascendTable[i].PV = .1f;          
            ascendTable[i].sampleList = 7;
            ascendTable[i].parkTime = new TimeSpan(0, 0, 0);
          }
          break;
      }
    }

    private static FullMission mission60mHoldAt6 = new FullMission();

    /// <summary>
    /// Path buffer reused by each load; cleared first so an earlier path is not appended to.
    /// </summary>
    private static StringBuilder fileName = new StringBuilder(128);
    public static StringBuilder missionFileName = new StringBuilder(128);
    
    public static void upMission()
    {
      sbTemp.Clear();
      sbTemp.Append("Recovery mode = ");
      sbTemp.Append(recoveryMode.ToString());
      EngrLogger.writeToColumns(sbTemp);

      sbTemp.Clear();
      sbTemp.Append("Park Sample Period = ");
      sbTemp.Append(parkSamplePeriod.ToString());
      EngrLogger.writeToColumns(sbTemp);

      // Descend rows are logged as "Pressure table" and ascend rows as "Ascend table", each with
      // its index; PV is printed with three decimals, so .1 shows as 0.100.
      for (int i = 0; i < descendTable.Length; i++)
      {
        sbTemp.Clear();
        sbTemp.Append("Pressure table ");
        sbTemp.Append(i.ToString());
        sbTemp.Append(" Pressure, PV, Park Time, sample list: ");
        sbTemp.Append(descendTable[i].pressure.ToString());
        sbTemp.Append(", ");
        sbTemp.Append(descendTable[i].PV.ToString("f3"));
        sbTemp.Append(", ");
        sbTemp.Append(descendTable[i].parkTime.ToString());
        sbTemp.Append(", ");
        sbTemp.Append(descendTable[i].sampleList.ToString());
        EngrLogger.writeToColumns(sbTemp);
      }

      for (int i = 0; i < ascendTable.Length; i++)
      {
        sbTemp.Clear();
        sbTemp.Append("Ascend table ");
        sbTemp.Append(i.ToString());
        sbTemp.Append(" Pressure, PV, Park Time, sample list: ");
        sbTemp.Append(ascendTable[i].pressure.ToString());
        sbTemp.Append(", ");
        sbTemp.Append(ascendTable[i].PV.ToString("f3"));
        sbTemp.Append(", ");
        sbTemp.Append(ascendTable[i].parkTime.ToString());
        sbTemp.Append(", ");
        sbTemp.Append(ascendTable[i].sampleList.ToString());
        EngrLogger.writeToColumns(sbTemp);
      }
    }


    /// <summary>
    /// Load an uploaded mission from the SD card.
    /// </summary>
    public static void loadMissionFromSD()
    {
      // The path is the SD root directory, a separator and Program.missionFileName; FileMode.Open
      // throws if that file does not exist.
      fileName.Clear();
      fileName.Append(EngrLogger.sdVol.RootDirectory);
      fileName.Append(Path.DirectorySeparatorChar);
      fileName.Append(Program.missionFileName);
      missionFile = new FileStream(fileName.ToString(), FileMode.Open, FileAccess.Read);
      // The whole file is read into one buffer of this size before deserializing.
      int fileSize = (int)missionFile.Length;


      byte[] stream = new byte[fileSize];
      missionFile.Read(stream, 0, fileSize);

      FullMission fmTemp = (FullMission)Microsoft.SPOT.Reflection.Deserialize(stream, typeof(FullMission));
      // The stream is closed only after deserialization, so an exception there leaves it open.
      missionFile.Close();
      recoveryMode = fmTemp.recoveryMode;
      // Hours, minutes and seconds are kept, as for the park times; days are dropped.
      parkSamplePeriod = new TimeSpan(fmTemp.samplePeriod.Hours, fmTemp.samplePeriod.Minutes, fmTemp.samplePeriod.Seconds);

      // New arrays sized to the loaded tables replace whatever createMission or an earlier load
      // built.
      descendTable = new PressureTable[fmTemp.descendTable.Length];
      for (int i = 0; i < fmTemp.descendTable.Length; i++)
      {
        descendTable[i].pressure = fmTemp.descendTable[i].pressure;
        descendTable[i].PV = fmTemp.descendTable[i].PV;
        descendTable[i].parkTime = new TimeSpan(fmTemp.descendTable[i].parkTime.Hours,
                                                fmTemp.descendTable[i].parkTime.Minutes,
                                                fmTemp.descendTable[i].parkTime.Seconds);
        descendTable[i].sampleList = fmTemp.descendTable[i].sampleList;
      }

      ascendTable = new PressureTable[fmTemp.ascendTable.Length];
      for (int i = 0; i < fmTemp.ascendTable.Length; i++)
      {
        ascendTable[i].pressure = fmTemp.ascendTable[i].pressure;
        ascendTable[i].PV = fmTemp.ascendTable[i].PV;
        ascendTable[i].parkTime = new TimeSpan(fmTemp.ascendTable[i].parkTime.Hours,
                                                fmTemp.ascendTable[i].parkTime.Minutes,
                                                fmTemp.ascendTable[i].parkTime.Seconds);
        ascendTable[i].sampleList = fmTemp.ascendTable[i].sampleList;
      }


    }//loadMissionFromSD
    

    /// <summary>
    /// Mission's own buffer, separate from StateBase.sbTemp; upMission clears it before each log
    /// line.
    /// </summary>
    private static StringBuilder sbTemp = new StringBuilder(256);
  }//end of class


        /// <summary>
        /// Because the Mission class is not serializable, this intermediate class needs to be defined.
        /// </summary>
        [Serializable]
        public class FullMission
        {
            /// <summary>
            /// Holds the same four values that loadMissionFromSD copies into Mission's statics.
            /// </summary>
            public bool recoveryMode;
            public TimeSpan samplePeriod;

            public PressureTable[] descendTable;
            public PressureTable[] ascendTable;
        }
        
}
