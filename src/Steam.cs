/*
 * Wraps the native PidSteam library's exports as static extern methods and adds managed helpers on
 * top of them. Constructing a Steam instance calls Init and sets Platform.IsSteam on success, and
 * the finalizer calls Term only if that flag is set and Ready returns true. Leaderboard scores
 * carry a fixed 256-byte details block, which LeaderboardDetailsCreate packs from a
 * statistic-to-float dictionary and LeaderboardDetailsRead unpacks. The file helpers copy bytes
 * between managed arrays and unmanaged buffers around the native read and write calls, and
 * StatsGet chains stat reads while remembering whether any of them failed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Statistic = GameManager.Statistic;

public class Steam
    {
    /// <summary>
    /// Returns a raw pointer rather than a string, so a caller has to turn it into text with one of
    /// the Marshal.PtrToString methods.
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "GetNextDebugOutput")]
    public static extern IntPtr GetNextDebugOutput();

    [DllImport("PidSteam", EntryPoint = "SteamUserIDStatic")]
    public static extern ulong SteamUserIDStatic();

    [DllImport("PidSteam", EntryPoint = "SteamUserID")]
    public static extern ulong SteamUserID();

    [DllImport("PidSteam", EntryPoint = "GetSteamName")]
    public static extern string GetSteamName(ulong steamUserId);

    [DllImport("PidSteam", EntryPoint = "GetSteamDirectory")]
    public static extern string GetSteamDirectory();

    [DllImport("PidSteam", EntryPoint = "Init")]
    public static extern bool Init();

    [DllImport("PidSteam", EntryPoint = "Update")]
    public static extern void Update();

    [DllImport("PidSteam", EntryPoint = "Term")]
    public static extern void Term();

    /// <summary>
    /// The finalizer checks this before calling Term.
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "Ready")]
    public static extern bool Ready();

    [DllImport("PidSteam", EntryPoint = "Online")]
    public static extern bool Online();
    //--------

    [DllImport("PidSteam", EntryPoint = "StatsReset")]
    public static extern bool StatsReset();

    [DllImport("PidSteam", EntryPoint = "StatsReady")]
    public static extern bool StatsReady();

    //StatsStates
    public enum StatsStates 
        {
            OFFLINE,
            READY,
            RECEIVING,
            STORING,
            ERROR
        }
    /// <summary>
    /// Returns a plain int; cast it to StatsStates, whose implicit values run in declaration order
    /// from 0 (OFFLINE) to 4 (ERROR).
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "StatsState")]
    public static extern int StatsState();

    [DllImport("PidSteam", EntryPoint = "StatsStore")]
    public static extern bool StatsStore();

    //--------
    [DllImport("PidSteam", EntryPoint = "StatsGetInt")]
    public static extern bool StatsGetInt(string statName, ref int data);

    [DllImport("PidSteam", EntryPoint = "StatsSetInt")]
    public static extern bool StatsSetInt(string statName, int data);

    [DllImport("PidSteam", EntryPoint = "StatsGetFloat")]
    public static extern bool StatsGetFloat(string statName, ref float data);

    [DllImport("PidSteam", EntryPoint = "StatsSetFloat")]
    public static extern bool StatsSetFloat(string statName, float data);

    //--------
    [DllImport("PidSteam", EntryPoint = "AchievementName")]
    public static extern string AchievementName(string achievementName);

    [DllImport("PidSteam", EntryPoint = "AchievementDesc")]
    public static extern string AchievementDesc(string achievementName);

    [DllImport("PidSteam", EntryPoint = "AchievementUnlock")]
    public static extern bool AchievementUnlock(string achievementName);

    [DllImport("PidSteam", EntryPoint = "AchievementUnlocked")]
    public static extern bool AchievementUnlocked(string achievementName);

    //--------
    public struct LeaderboardDetails
    {
        /// <summary>
        /// Marshalled as an inline array of exactly 256 bytes; LeaderboardDetailsCreate always
        /// fills it with a 256-byte array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] data;
    }

    /// <summary>
    /// Filled by LeaderboardGetEntry; C# structs use sequential layout by default, so the order and
    /// types of these fields decide where the native values land.
    /// </summary>
    public struct LeaderboardEntry
        {
        public ulong UserId;
        public int Rank;
        public int Score;
        public int Details;
        public ulong HandleUserCreatedContent;
        }

    /// <summary>
    /// Matches the int from LeaderboardState by declaration order, from NONE as 0 to ERROR as 3.
    /// </summary>
    public enum LeaderboardStates
        {
        NONE,
        READY,
        PROCESSING,
        ERROR
        }
    /// <summary>
    /// Sent to native code as its int value: NONE 0, KEEPBESTSCORE 1, FORCEUPDATE 2.
    /// </summary>
    public enum LeaderboardUploadMethod
        {
        NONE,
        KEEPBESTSCORE,
        FORCEUPDATE
        }
    /// <summary>
    /// Sent as its int value, from GLOBAL as 0 to USERS as 3.
    /// </summary>
    public enum LeaderboardRequest
        {
        GLOBAL,
        GLOBALAROUNDUSER,
        FRIENDS,
        USERS
        }

    [DllImport("PidSteam", EntryPoint = "LeaderboardState")]
    public static extern int LeaderboardState();

    [DllImport("PidSteam", EntryPoint = "LeaderboardFind")]
    public static extern bool LeaderboardFind(string statName);

    /// <summary>
    /// Private; callers use the public overload that takes a LeaderboardUploadMethod.
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "LeaderboardUploadScore")]
    static extern bool LeaderboardUploadScore(int score, int method, ref LeaderboardDetails details);

    [DllImport("PidSteam", EntryPoint = "UploadScoreResult")]
    public static extern bool UploadScoreResult(ref bool scoreChanged, ref int newRank, ref int prevRank);

    /// <summary>
    /// Private; callers use the public overload that takes a LeaderboardRequest.
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "LeaderboardDownloadScores")]
    static extern bool LeaderboardDownloadScores(int req, int rangeStart, int rangeEnd);

    [DllImport("PidSteam", EntryPoint = "LeaderboardGetEntry")]
    public static extern bool LeaderboardGetEntry(int index, ref LeaderboardEntry entry, ref LeaderboardDetails details);

    [DllImport("PidSteam", EntryPoint = "LeaderboardTotalEntryCount")]
    public static extern int LeaderboardTotalEntryCount();

    //--------
    [DllImport("PidSteam", EntryPoint = "SteamGetFileSize")]
    static extern int SteamGetFileSize(string filePath);

    [DllImport("PidSteam", EntryPoint = "SteamFileExists")]
    static extern bool SteamFileExists(string filePath);

    [DllImport("PidSteam", EntryPoint = "SteamWrite")]
    static extern bool SteamWrite(string filePath, IntPtr data, int size);

    /// <summary>
    /// Returns the number of bytes read; FileRead treats 0 as a failure.
    /// </summary>
    [DllImport("PidSteam", EntryPoint = "SteamRead")]
    static extern int SteamRead(string filePath, IntPtr data, int size);

    [DllImport("PidSteam", EntryPoint = "SteamDelete")]
    static extern bool SteamDelete(string filePath);
    //--------

    public Steam() 
        {
        // If the DLL or one of its entry points can't be loaded, Init throws, and the catch marks
        // the platform as not Steam. A false result from Init leaves Platform.IsSteam unchanged.
        try
            {
            var result = Init();
            if (result)
                {
                Platform.IsSteam = true;
                }
            }
        catch (Exception)
            {
            Platform.IsSteam = false;
            Debug.Log("DLL skipped.");
            }
        }

    ~Steam()
        {
        // Platform.IsSteam is tested first, so Ready is never called when the DLL failed to load.
        // Finalizers run at a time chosen by the garbage collector.
        if (Platform.IsSteam && Ready())
            Term();
        }

    /// <summary>
    /// Writes each entry as a 2-byte key and a 4-byte float, both little-endian, in dictionary
    /// order, then pads with zeros to 256 bytes. For example, 3 stats give 18 bytes followed by 238
    /// zeros.
    /// </summary>
    public static LeaderboardDetails LeaderboardDetailsCreate(Dictionary<Statistic, float> stats)
        {
        LeaderboardDetails details = new LeaderboardDetails();

        using (MemoryStream mem = new MemoryStream())
            {
            BinaryWriter w = new BinaryWriter(mem);

            foreach (KeyValuePair<Statistic, float> kvp in stats)
                {
                w.Write((ushort)kvp.Key);
                w.Write(kvp.Value);
                }

            byte[] data = mem.ToArray();
            // 42 entries take 252 bytes; 43 take 258, which logs this error, and the copy below
            // keeps only the first 256 bytes.
            if (data.Length > 256)
                {
                Debug.LogError("SceNpScoreGameInfoCreate: data is too long (" + data.Length.ToString() + ").");
                }

            byte[] newData = new byte[256];
            for (int i = 0; i < 256; ++i)
                {
                if (i < data.Length)
                    {
                    newData[i] = data[i];
                    }
                else
                    {
                    newData[i] = 0x00;
                    }
                }

            details.data = newData;
            }
        return details;
        }

    /// <summary>
    /// Reads one 6-byte record per Statistic name, so the enum must have no more than 42 names to
    /// stay inside the 256 bytes; past that, ReadByte throws EndOfStreamException.
    /// </summary>
    public static Dictionary<Statistic, float> LeaderboardDetailsRead(LeaderboardDetails info)
        {
        Dictionary<Statistic, float> ret = new Dictionary<Statistic, float>();

        using (MemoryStream mem = new MemoryStream(info.data))
            {
            BinaryReader reader = new BinaryReader(mem);
            int total = System.Enum.GetNames(typeof(Statistic)).Length;

            for (int i = 0; i < total; ++i)
                {
                byte b1 = reader.ReadByte(), b2 = reader.ReadByte();
                ushort us = (ushort)((b2 << 1) | b1);
                Statistic s = (Statistic)us;
                // Reads the 4-byte little-endian float that follows the key.
                float value = reader.ReadSingle();
                ret.Add(s, value);
                }
            }

        return ret;
        }

    public static bool FileExists(string filePath)
        {
        return SteamFileExists(filePath);
        }

    /// <summary>
    /// Copies the stream from its current position into an unmanaged buffer of stream.Length bytes
    /// and passes its pointer to the native write. A false result throws a plain Exception.
    /// </summary>
    public static bool FileWrite(string filePath, Stream stream)
        {
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);
        IntPtr buff = Marshal.AllocHGlobal(data.Length);
        Marshal.Copy(data, 0, buff, data.Length);

        bool res = SteamWrite(filePath, buff, data.Length);
        if (!res) throw new System.Exception();
        Marshal.FreeHGlobal(buff);
        return true;
        }

    /// <summary>
    /// Checks that the file exists, asks for its size, reads it into an unmanaged buffer, and
    /// copies back only the byte count the native read reports. Any bytes past that count stay
    /// zero.
    /// </summary>
    public static Stream FileRead(string filePath)
        {
        if (!FileExists(filePath)) throw new FileNotFoundException();
        int size = SteamGetFileSize(filePath);
        byte[] data = new byte[size];
        IntPtr buff = Marshal.AllocHGlobal(size);
        int res = SteamRead(filePath, buff, size);
        if (res == 0) throw new FileLoadException();

        Marshal.Copy(buff, data, 0, res);
        Marshal.FreeHGlobal(buff);
        return new MemoryStream(data);
        }

    public static bool FileDelete(string filePath)
        {
        // A missing file throws FileNotFoundException, and a failed native delete throws a plain
        // Exception, so a normal return is always true.
        if (!FileExists(filePath)) throw new FileNotFoundException();
        bool res = SteamDelete(filePath);
        if (!res) throw new Exception();
        return true;
        }

    public static bool LeaderboardUploadScore(int score, LeaderboardUploadMethod method, bool useDetails, ref LeaderboardDetails details)
        {
        // Casts the method to its int value, so KEEPBESTSCORE sends 1. Details are passed by
        // reference and must hold a 256-byte array.
        return LeaderboardUploadScore(score, (int)method, ref details);
        }

    /// <summary>
    /// After any read fails, later calls skip the native call and return 0. For example, if
    /// Int("a") succeeds and Float("b") fails, then Int("c") returns 0 and Success() returns false.
    /// </summary>
    public class StatsGet
        {
        bool _success = true;

        public StatsGet() { }

        public int Int(string statName)
            {
            int data = 0;
            // Returns whatever the native call left in data, which starts at 0.
            if (_success) _success = StatsGetInt(statName, ref data);

            return data;
            }

        public float Float(string statName)
            {
            float data = 0.0f;
            if (_success) _success = StatsGetFloat(statName, ref data);
            return data;
            }

        public bool Success() { return _success; }
        }

    public static bool LeaderboardDownloadScores(LeaderboardRequest req, int rangeStart, int rangeEnd)
        {              
        // Casts the request to its int value before calling the private native overload.
        return LeaderboardDownloadScores((int)req, rangeStart, rangeEnd);
        }
    }
