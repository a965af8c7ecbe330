/*
 * Gathers the fixed values the rest of the program shares: folder and file paths, cloud timings,
 * device command codes, unit ids, firmware minimums, sample rates, unit conversions and test
 * thresholds. Only the static readonly fields do work at run time. They are set once, when the
 * class is first used, in the order they are declared, and several build on earlier ones through
 * Path.Combine. Const values are copied into calling code when it compiles, so changing one needs
 * every project that uses it rebuilt.
 */
using System.IO;

namespace Privivia.ObdeRex.Domain.Entities.Shared;

public static class Constants
{
    #region GENERALS

    // ReSharper disable once InconsistentNaming
    public const string AppGuid = "9bffefcc-85f0-4518-8615-9d95e889c84b";

    /// <summary>
    /// Relative path with no drive or root. Fields built from it stay relative unless
    /// CommonApplicationDataFolder is combined in front, as DefaultBackupFolder,
    /// BootstrapperLogFile and CustomLogoImageFile do.
    /// </summary>
    public const string DefaultCommonFolder = "Privivia Innovation as\\ObdeRexNet(x64)";
    public static readonly string CommonApplicationDataFolder = 
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    public const string MlDownloadLink = "https://www.product-site.example/downloads/";
    /// <summary>
    /// Builds an absolute path under common application data on every call and does not use
    /// DefaultCommonFolder, so its result need not match the relative DefaultSoundsFolder field.
    /// </summary>
    public static string GetDefaultSoundsFolder()
    {
        var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        return Path.Combine(commonApplicationData, "Privivia Innovation as", "ObdeRex(x64)", "Media", "Sounds");
    }

    #endregion


    #region IMPORT EXPORT

    /// <summary>
    /// Root of the drive that holds the system folder; for example, a system folder of C:\Windows
    /// gives C:\. Static initializers run top to bottom, so this field must stay above
    /// DefaultMlLogFolder. If it were moved below, it would still be null when that path is built,
    /// and Path.Combine throws on null.
    /// </summary>
    private static readonly string? mainDisk = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? Path.GetTempPath();

    // ReSharper disable once InconsistentNaming
    public static readonly string DefaultMlLogFolder =
        Path.Combine(mainDisk!, "Temp\\Privivia");

    public const string DefaultImpExpPassword = "IMPORT_EXPORT_PASSWORD_PLACEHOLDER";

    #endregion

    #region CLOUD

    public const string CloudUrl = "http://localhost:26264/";
    public const string CloudUri = "https://cloud-api.example/";
    public const string CloudSignUpUri = "https://demo.product-site.example/auth/sign-up";
    public const string CloudForgotPasswordUri = "https://demo.product-site.example/auth/recovery-password";
    /// <summary>
    /// The cloud times are ordered: default 900000, then extend 600000, then busy extend 120000.
    /// </summary>
    public const int CloudLoggedDefaultTime = 900000;
    public const int CloudExtendTime = 600000;
    public const int CloudExtendTimeWhenBusy = 120000;

    #endregion

    #region ML
    
    public const string DefaultOrganizationName = "Privivia Innovation AS";
    public const int MONTH = 3;
    public const int YEAR = 26;
    public const int FIRMWARE_VERSION = 212;
    public const int DYNA_VERSION = 50;
    public const int WINC_VERSION = 190601;
    public const string HARDWARE_VID = "266D";
    public const int STATUS_INTERVAL = 1001; //1s

    /// <summary>
    /// The second entry is an assembly-qualified type name in the form "Namespace.Type, Assembly",
    /// which Type.GetType accepts. It resolves only while the named class keeps that namespace and
    /// its assembly keeps that name.
    /// </summary>
    public static readonly string[] DefaultTestTypeName = { "Test", "Privivia.ObdeRex.Domain.Entities.Template.TemplateProtocolStep, Privivia.ObdeRex.Domain" };
    /// <summary>
    /// The data, media and log paths below are relative. The field each one combines with must be
    /// declared above it, because a static field declared later is still null when these
    /// initializers run.
    /// </summary>
    public static readonly string DefaultDataFolder = Path.Combine(DefaultCommonFolder, "Data");
    public static readonly string DefaultDbUpdatesFolder = Path.Combine(DefaultDataFolder, "Updates");
    public static readonly string DefaultBackupFolder = Path.Combine(CommonApplicationDataFolder, DefaultCommonFolder, "Backup");

    // ReSharper disable once InconsistentNaming
    public static readonly string DefaultLogFolder = Path.Combine(DefaultCommonFolder, "Log");
    public static readonly string DefaultMediaFolder = Path.Combine(DefaultCommonFolder, "Media");
    public static readonly string DefaultImagesFolder = Path.Combine(DefaultMediaFolder, "Images");
    public static readonly string DefaultSoundsFolder = Path.Combine(DefaultMediaFolder, "Sounds");
    public static readonly string DefaultVideoFolder = Path.Combine(DefaultMediaFolder, "Video");

    public static readonly string DefaultDatabaseFile = Path.Combine(DefaultDataFolder, "ObdeRex.fdb5");
    public static readonly string MlLogFile = Path.Combine(DefaultMlLogFolder, "MlLog.txt");
    /// <summary>
    /// Path.Combine puts the relative DefaultLogFolder under the common data root, giving
    /// &lt;common data&gt;\&lt;DefaultCommonFolder&gt;\Log\Bootstrapper.txt. CustomLogoImageFile is
    /// built the same way through Media\Images.
    /// </summary>
    public static readonly string BootstrapperLogFile = Path.Combine(CommonApplicationDataFolder, DefaultLogFolder, "Bootstrapper.txt");
    public static readonly string CustomLogoImageFile = Path.Combine(CommonApplicationDataFolder, DefaultImagesFolder, "logo.mli");
    public static readonly string FirebirdFolder = Path.Combine(CommonApplicationDataFolder, "firebird");
    /// <summary>
    /// Reply codes are the request code plus CMD_REP_OFFSET; for example, CMD_REQ_STATUS 5 gives
    /// CMD_REP_STATUS 133, so every reply derived this way is 128 or higher. CMD_REP_ACK (1) does
    /// not follow this pattern. Changing the offset moves every derived code at once.
    /// </summary>
    public const int CMD_REP_OFFSET = 128;
    public const int CMD_REP_ACK = 1;
    public const int CMD_REP_UNKNOWNCMD = CMD_REP_OFFSET + 2;
    public const int CMD_KEEPALIVE_MPU = 3;
    public const int CMD_REQ_STATUS = 5;
    public const int CMD_REP_STATUS = CMD_REP_OFFSET + CMD_REQ_STATUS;
    public const int CMD_REQ_SETADDRESS = 6;
    public const int CMD_REP_SETADDRESS = CMD_REP_OFFSET + CMD_REQ_SETADDRESS;
    public const int CMD_REQ_ACTION = 7;
    public const int CMD_REP_ACTION = CMD_REP_OFFSET + CMD_REQ_ACTION;
    public const int CMD_REQ_DSUSTATUS = 8;
    public const int CMD_REP_DSUSTATUS = CMD_REP_OFFSET + CMD_REQ_DSUSTATUS;
    public const int CMD_REP_INFOSTATUS = CMD_REP_OFFSET + 10;
    /// <summary>
    /// Bootloader, flash and data commands are written as the offset minus n, so they fall below
    /// 128. Here 128 - 113 = 15, exit is 16, flash erase and program are 18 and 19, and
    /// CMD_SND_COMMAND is 60. Their replies add the offset back, so CMD_REP_DATA is 55 + 128 = 183.
    /// </summary>
    public const int CMD_GOTO_BOOTLOADER = CMD_REP_OFFSET - 113;
    public const int CMD_EXIT_BOOTLOADER = CMD_REP_OFFSET - 112;
    public const int CMD_FLASH_ERASE = CMD_REP_OFFSET - 110;
    public const int CMD_FLASH_PROG = CMD_REP_OFFSET - 109;
    public const int CMD_REQ_MPU_REBOOT = CMD_REP_OFFSET - 107;
    public const int CMD_REQ_WINC_FLASHVER = CMD_REP_OFFSET - 106;
    public const int CMD_REP_WINC_FLASHVER = CMD_REP_OFFSET + CMD_REQ_WINC_FLASHVER;
    public const int CMD_WINC_ERASE = CMD_REP_OFFSET - 105;
    public const int CMD_WINC_PROG = CMD_REP_OFFSET - 104;
    public const int CMD_SND_PROD_DATA = CMD_REP_OFFSET - 103;
    public const int CMD_REQ_PROD_DATA = CMD_REP_OFFSET - 102;
    public const int CMD_REP_PROD_DATA = CMD_REP_OFFSET + CMD_REQ_PROD_DATA;
    public const int CMD_REQ_DATA = CMD_REP_OFFSET - 73;
    public const int CMD_REP_DATA = CMD_REP_OFFSET + CMD_REQ_DATA;
    public const int CMD_SND_CALIB = CMD_REP_OFFSET - 72;
    public const int CMD_ACC_CALIB = CMD_REP_OFFSET + CMD_SND_CALIB;
    public const int CMD_REQ_CALIB = CMD_REP_OFFSET - 71;
    public const int CMD_REP_CALIB = CMD_REP_OFFSET + CMD_REQ_CALIB;
    public const int CMD_SND_SETUP = CMD_REP_OFFSET - 70;
    public const int CMD_SND_COMMAND = CMD_REP_OFFSET - 68;
    /// <summary>
    /// These bytes equal the ASCII control characters of the same names.
    /// </summary>
    public const byte MLNET_SYN = 0x16;
    public const byte MLNET_SOH = 0x01;
    public const byte MLNET_EOT = 0x04;
    public const int FIRST_CMD_PTR = 9;
    public const int MAX_DSU_PORTS = 10;
    /// <summary>
    /// Each unit-to-host value is its host-to-unit counterpart with bit 0x80 set: 0x00 | 0x80 =
    /// 0x80 for the MPU and 0x20 | 0x80 = 0xA0 for the DSU. That one bit is the only difference
    /// within each pair.
    /// </summary>
    public const byte JL_HOST_MPU = 0x00;
    public const byte JL_HOST_DSU = 0x20;
    public const byte JL_MPU_HOST = 0x80;
    public const byte JL_DSU_HOST = 0xA0;
    /// <summary>
    /// BATWARNING (3.5) lies between BatVolt25 (3.62) and BatVolt5 (3.47) at the end of the class,
    /// and DSUBATWARNING is twice BATWARNING.
    /// </summary>
    public const float BATWARNING = 3.5f;
    public const float DSUBATWARNING = 7.0f;
    /// <summary>
    /// Most MSE codes have a _S string holding the same number in decimal, such as 0xFD with "253"
    /// and 0x13B with "315", so a change to one needs the same change to its partner. Codes above
    /// 255, such as 0x101, are int because they don't fit the byte type the sensor codes use.
    /// </summary>
    public const byte MSE_BASIC = 0xFD;
    public const string MSE_BASIC_S = "253";
    public const int MSE_BASIC_DSU = 0x101;
    public const string MSE_BASIC_DSU_S = "257";
    public const int MSE_BASIC_RF = 0x102;
    public const string MSE_BASIC_RF_S = "258";
    public const int MSE_BASIC_LIX = 0x13B;
    public const string MSE_BASIC_LIX_S = "315";
    public const int MSE_BASIC_SDI = 0xFE;
    public const string MSE_BASIC_SDI_S = "254";
    public const int MSE_BASIC_WDI = 0x12B;
    public const string MSE_BASIC_WDI_S = "299";
    public const byte MSE_ENC_01 = 0x01;
    public const string MSE_ENC_01_S = "1";
    public const byte MSE_FCS_01 = 0x02;
    public const string MSE_FCS_01_S = "2";
    public const byte MSE_FPL_01 = 0x03;
    public const string MSE_FPL_01_S = "3";
    public const byte MSE_IMU_01 = 0x04;
    public const string MSE_IMU_01_S = "4";
    public const byte MSE_EMG_01 = 0x05;
    public const string MSE_EMG_01_S = "5";
    public const byte MSE_EGM_01 = 0x06;
    public const string MSE_EGM_01_S = "6";
    public const byte MSE_TJP_01 = 0x07;
    public const string MSE_TJP_01_S = "7";
    public const byte MSE_TPC_01 = 0x08;
    public const string MSE_TPC_01_S = "8";
    public const byte MSE_TTG_01 = 0x09;
    public const string MSE_TTG_01_S = "9";
    public const byte MSE_TAP_01 = 0x0A;
    public const string MSE_TAP_01_S = "10";
    public const byte MSE_DFG_01 = 0x0B;
    public const string MSE_DFG_01_S = "11";
    public const byte MSE_LAZ_01 = 0x0C;
    public const string MSE_LAZ_01_S = "12";
    public const byte MSE_TPC_02 = 0x0D;
    public const string MSE_TPC_02_S = "13";
    public const byte MSE_FCW_01 = 0x0E;
    public const string MSE_FCW_01_S = "14";
    public const byte MSE_SST_01 = 0x0F;
    public const string MSE_SST_01_S = "15";
    public const byte MSE_CFM_01 = 0x10;
    public const string MSE_CFM_01_S = "16";
    public const byte MSE_PVM_01 = 0xF8;
    public const string MSE_PVM_01_S = "248";
    public const byte MSE_BROADCAST = 0x00;
    /// <summary>
    /// Unit ids mix decimal and hex notation. The hex ones read 0x1E = 30, 0x1F = 31, 0x20 = 32,
    /// 0x21 = 33, 0x24 = 36 and 0x3E = 62, and MB_PC (0xFF = 255) is the largest.
    /// </summary>
    public const int MB_PC = 0xFF;
    public const int MB_SDI01 = 1;
    public const int MB_DSU01 = 4;
    public const int MB_DSU01_2 = 2;
    public const int MB_DSU01_3 = 3;
    public const int MB_SST01 = 5;
    public const int MB_EMG = 6;
    public const int MB_IMU = 7;
    public const int MB_EGM = 8;
    public const int MB_LEG = 9;
    public const int MB_FCW = 10;
    public const int MB_TAP = 11;
    public const int MB_FPL01 = 12;
    public const int MB_TPC02_S = 13;
    public const int MB_IMU02 = 14;
    public const int MB_TPC02_L = 15;
    public const int MB_LDU01 = 16;
    public const int MB_TPC01 = 17;
    public const int MB_TTG02 = 18;
    public const int MB_FCS01 = 20;
    public const int MB_TJP01 = 21;
    public const int MB_TTG01 = 22;
    public const int MB_ENC01 = 23;
    public const int MB_JM2_M = 24;
    public const int MB_JM2_S = 25;
    public const int MB_JM2_S_U = 26;
    public const int MB_TPC02_WOL = 27;
    public const int MB_RFH01_24S = 28;
    public const int MB_RFH01_24 = 29;
    public const int MB_RFH01_915 = 0x1E;
    public const int MB_RFH01_868 = 0x1F;
    public const int MB_DFX01 = 0x20;
    public const int MB_DFX02 = 0x21;
    public const int MB_DFR01 = 0x24;
    public const int MB_LDU02_89 = 40;
    public const int MB_LDU02_24 = 41;
    public const int MB_XXXX_2 = 42;
    public const int MB_LDU02_89_2 = 43;
    public const int MB_CFM01 = 44;
    public const int MB_FPL01_2 = 45;
    public const int MB_WDI01 = 46;
    public const int MB_WDI01_S = 47;
    public const int MB_TPC02_24_WOL = 48;
    public const int MB_TPC02_24_L = 49;
    public const int MB_PVM = 56;
    public const int MB_LIX = 0x3E;
    public const int MB_NIX = 15;
    /// <summary>
    /// EGM, FCW and TAP share the value 13, so this value alone does not tell those three apart.
    /// </summary>
    public const int DATA_STRUCT_IMU = 17;
    public const int DATA_STRUCT_EMG = 25;
    public const int DATA_STRUCT_EGM = 13;
    public const int DATA_STRUCT_FCW = 13;
    public const int DATA_STRUCT_TAP = 13;
    public const int DATA_STRUCT_TPC = 26;
    public const int DATA_STRUCT_PVM = 21;
    public const int DATA_STRUCT_LDU01 = 10;
    public const int DATA_STRUCT_LDU02 = 82;
    public const int DATA_STRUCT_SST = 6;
    /// <summary>
    /// Every minimum here is at most FIRMWARE_VERSION (212), and MINFRW_FCW01 equals it.
    /// </summary>
    public const int MINFRW_SDI01 = 195;
    public const int MINFRW_DSU01 = 207;
    public const int MINFRW_DSU01_2 = 207;
    public const int MINFRW_DSU01_3 = 199;
    public const int MINFRW_SST01 = 199;
    public const int MINFRW_EMG01 = 208;
    public const int MINFRW_IMU01 = 208;
    public const int MINFRW_EGM01 = 208;
    public const int MINFRW_LEG01 = 184;
    public const int MINFRW_FCW01 = 212;
    public const int MINFRW_TAP01 = 184;
    public const int MINFRW_FPL01 = 207;
    public const int MINFRW_TPC02_S = 198;
    public const int MINFRW_IMU02 = 208;
    public const int MINFRW_TPC02_L = 198;
    public const int MINFRW_LDU01 = 184;
    public const int MINFRW_TPC01 = 184;
    public const int MINFRW_TTG02 = 210;
    public const int MINFRW_TAC01 = 184;
    public const int MINFRW_FCS01 = 208;
    public const int MINFRW_TJP01 = 184;
    public const int MINFRW_TTG01 = 184;
    public const int MINFRW_ENC01 = 184;
    public const int MINFRW_TJP02_M = 205;
    public const int MINFRW_TJP02_S = 205;
    public const int MINFRW_TJP02_S_U = 205;
    public const int MINFRW_TPC02_WOL = 184;
    public const int MINFRW_RFH01_24S = 199;
    public const int MINFRW_RFH01_24 = 199;
    public const int MINFRW_RFH01_915 = 191;
    public const int MINFRW_RFH01_868 = 191;
    public const int MINFRW_DFX01 = 195;
    public const int MINFRW_DFX02 = 206;
    public const int MINFRW_DFR02 = 206;
    public const int MINFRW_DFX01_7 = 201;
    public const int MINFRW_LDU02_89 = 198;
    public const int MINFRW_LDU02_24 = 208;
    public const int MINFRW_XXXXX_2 = 184;
    public const int MINFRW_LDU02_89_2 = 198;
    public const int MINFRW_FPL01_1 = 207;
    public const int MINFRW_CFB01 = 207;
    public const int MINFRW_FPL01_2 = 207;
    public const int MINFRW_WDI01 = 207;
    public const int MINFRW_WDI01_S = 207;
    public const int MINFRW_TPC02_24_WOL = 208;
    public const int MINFRW_TPC02_24_L = 208;
    /// <summary>
    /// Most sensors use a rate of 200; EMG, TTG, TAP and TPC_02 use 1000, and LAZ uses 20. None
    /// exceeds MaxFrequency (1000) further down.
    /// </summary>
    public const int SR_ENC_01 = 200;
    public const int SR_FCS_01 = 200;
    public const int SR_FPL_01 = 200;
    public const int SR_IMU_01 = 200;
    public const int SR_EMG_01 = 1000;
    public const int SR_EGM_01 = 200;
    public const int SR_TJP_01 = 200;
    public const int SR_TPC_01 = 200;
    public const int SR_TTG_01 = 1000;
    public const int SR_TAP_01 = 1000;
    public const int SR_DFG_01 = 200;
    public const int SR_LAZ_01 = 20;
    public const int SR_TPC_02 = 1000;
    public const int SR_FCW_01 = 200;
    public const int SR_PVM_01 = 200;
    public const double PADSIZEX = 176.1;
    public const double PADSIZEY = 133.5;
    public const byte LZNOCOMMAND = 0;
    public const byte LZSTARTSEND = 1;
    public const byte LZPOINTERBEAM = 2;
    public const byte LZLASERPOWER = 4;
    public const byte FCSSAMPLERATE = 0;
    public const byte DFXTOPIDYNA = 1;
    public const byte DFXTOPISTAT = 2;
    public const byte DFXNEWMODE = 16;
    public const byte DFXNEWOFFET = 17;
    public const byte DFXNEWSTOP = 18;
    public const byte DFXNEWDATA = 21;
    public const byte DFXAPPMODE = 64;
    public const byte DFXNEWFILE = 66;
    public const byte DFXFILEDATA = 68;
    /// <summary>
    /// Readonly fixes only the reference, so code elsewhere can still add or change entries.
    /// Reading a key that isn't listed through the indexer throws KeyNotFoundException, while
    /// TryGetValue returns false instead. The tuple fields are named, so [1132].Width is 560.
    /// </summary>
    public static readonly Dictionary<int, (int Length, int Width, int ZeroX, int ZeroY)> ForcePlatesDimentions =
        new()
        {
            { 1130, (520, 694, 80, 106) },
            { 1132, (360, 560, 40, 40) },
            { 1133, (260, 360, 40, 40) },
            { 1135, (158, 280, 42, 20) },
        };

    public static readonly string[] SeriesTestConditions = {"END", "H", "RJ", "LPS", "SST", "SHS", "TMA", "GPW", "FA", "LFV", "DPL", "RUS", "RES", "OVR", "COD"};
    /// <summary>
    /// These arrays hold raw MB_ ids: 1 is MB_SDI01, 4 is MB_DSU01, 46 is MB_WDI01 and 56 is
    /// MB_PVM. Renumbering an MB_ constant does not update them, and their elements can be
    /// overwritten at run time.
    /// </summary>
    public static readonly byte[] MbIdsComChangeRequired = { 1, 4, 6, 7, 8, 10, 11, 13, 14, 15, 26, 27, 40, 41, 43, 46, 48, 49, 56 };
    public static readonly byte[] MbIdsWireless = { 6, 7, 8, 10, 11, 13, 14, 15, 27, 40, 41, 43, 48, 49, 56, 57 };
    /// <summary>
    /// MainSyncUnitsMbIds is MainUnitsMbIds without 2 (MB_DSU01_2). HybridUnitsMbIds holds the
    /// LDU02 ids 40, 41 and 43, which also appear in both arrays above.
    /// </summary>
    public static readonly byte[] MainUnitsMbIds = { 1, 2, 4, 46 };
    public static readonly byte[] MainSyncUnitsMbIds = { 1, 4, 46 };
    public static readonly byte[] HybridUnitsMbIds = { 40, 41, 43 };
    public const int AdvancedTest = 1;
    public const int DynamicStrengthTest = 2;
    public const int IsometricStrengthTest = 3;
    public const int TappingTest = 5;
    public const int JumpTest = 6;
    public const int ManualTest = 7;
    public const int PvmTest = 8;
    public const int SpeedTest = 9;
    public const int JointFlexibilityTest = 10;
    public const int RunningEconomyTest = 11;
    public const int GaitPhasesTest = 12;
    public const int PosturalSwayTest = 13;
    public const int PolingTest = 15;
    public const int ContactTimeTest = 16;
    /// <summary>
    /// Product ids are four-digit hex text, as is HARDWARE_VID. Apart from PID_BOOTLOADER, the last
    /// two digits match an MB_ id: 100A gives 0x0A = 10 (MB_FCW), 102E gives 46 (MB_WDI01) and 103E
    /// gives 62 (MB_LIX).
    /// </summary>
    public const string PID_BOOTLOADER = "1000";
    public const string PID_SDI = "1001";
    public const string PID_DSU = "1004";
    public const string PID_IMU = "1007";
    public const string PID_EMG = "1006";
    public const string PID_EGM = "1008";
    public const string PID_FCW = "100A";
    public const string PID_TAP = "100B";
    public const string PID_TPC = "100D";
    public const string PID_IMU2 = "100E";
    public const string PID_TPC2 = "100F";
    public const string PID_WDI = "102E";
    public const string PID_LIX = "103E";
    public const string PID_TJP2 = "101A";
    /// <summary>
    /// GRAVITY is standard gravity in metres per second squared. Deg2Rad and Rad2Deg are pi/180 and
    /// 180/pi, rounded.
    /// </summary>
    public const float GRAVITY = 9.80665f;
    public const double Deg2Rad = 0.0174532925;
    public const double Rad2Deg = 57.29577958;
    /// <summary>
    /// Each conversion pair is a rounded reciprocal, so a round trip drifts slightly. One yard
    /// times 0.9144 times 1.0936 gives 0.99999 yard, and 12 inches times 0.0833 gives 0.9996 feet.
    /// </summary>
    public const float YardsToMeters = 0.9144f;
    public const float MetersToYards = 1.0936f;
    public const float FeetToCentimeters = 30.48f;
    public const float CentimetersToFeet = 0.0328f;
    public const float InchesToCentimeters = 2.54f;
    public const float CentimetersToInches = 0.3937f;
    public const float FeetToInches = 12f;
    public const float InchesToFeet = 0.0833f;
    public const float MetersToInches = 39.3701f;
    public const float InchesToMeters = 0.0254f;
    public const int PreTestTime = 1500;
    public const int TimeBeforeStart = 500;
    public const int TimeAfterEnd = 500;
    /// <summary>
    /// The serial range from 1,000,000,000 to 2,000,000,000 fits in int, whose maximum is
    /// 2,147,483,647, and every serial in it has ten digits.
    /// </summary>
    public const int SN_RANGE_START = 1000000000;
    public const int SN_RANGE_END = 2000000000;
    public const string SN_DUAL_SENSOR_FP = "1139";
    public const int DualForceSensor = 1;
    public const int DualForcePlate = 2;
    public const int ForcePoleSensor = 3;
    public const string TestViewThemePath = "Privivia.ObdeRex.Themes.TestViewTheme";
    public const string TestViewDarkTheme = "DarkTheme.xaml";
    public const string TestViewLightTheme = "LightTheme.xaml";
    public const int MaxFrequency = 1000;
    public const int MaxStreamingUnits = 2;


    #endregion

    public const int NotableElement = 15;
    /// <summary>
    /// Some thresholds come in min/max pairs, such as DfxMinPullInSpeed 2 and DfxMaxPullInSpeed 8.
    /// The Res and Ovr force minimums carry the same suffixes as RES and OVR in
    /// SeriesTestConditions.
    /// </summary>
    public const float DfxMinDistSpeed = 1.4f;
    public const float DfxPreoffsetSpeed = 1f;
    public const float DfxMinOffsetSpeed = 2.5f;
    public const float DfxMinStopOverSpeed = 6f;
    public const float DfxStartOverSpeed = 7f;
    public const float DfxStandStillSpeed = 0.2f;
    public const float DfxLineLengthSpeed = 120f;
    public const float DfxPreStopSpeed = 5f;
    public const float DfxMinMarkerDist = 5f;
    public const float DfxMinPullInForceRes = 0.5f;
    public const float DfxMinPullInForceOvr = 2f;
    public const float DfxMinPullOutForce = 1f;
    public const float DfxMinSprintDist = 15f;
    public const float DfxMinRunSpeed = 1.5f;
    public const float DfxMaxForce = 50f;
    public const float DfxMinPullInSpeed = 2f;
    public const float DfxMaxPullInSpeed = 8f;

    public const int MaxAllowedTimestampDifference = 5000;
    public const float MinSprintDistance = 10f;
    public const float MinRunUpDistance = 1f;
    public const float TotalAdSprintDistance = 20f;
    public const float DfxHeavyLoadLimit = 10f;
    public const float ExtraSprintDistance = 0.1f;
    public const float MaxExtraSprintDistance = 2f;
    public const int EmgNormalizationExp = 1440;
    public const float CoDMaxForce = 30f;
    public const float CoDMinForce = 0.5f;
    public const int CoDPercentForce = 30;
    public const int StartTimeMarkEndDistance = 3;
    /// <summary>
    /// This field is neither const nor readonly, so any code can reassign this value tuple. Its
    /// fields are unnamed and read as Item1 (2000) and Item2 (3000), and OymToSetTime equals the
    /// upper bound.
    /// </summary>
    public static (int, int) OymSetToGunTimeRange = (2000, 3000);
    public const uint OymToSetTime = 3000;
    /// <summary>
    /// The repeat times are ordered 5000, 10000, then 90000. They are uint, so subtracting a larger
    /// one from a smaller one wraps around instead of going negative in unchecked code.
    /// </summary>
    public const uint OymRepeatTime = 10000;
    public const uint OymDetectionTime = 2000;
    public const uint OymMinRepeatTime = 5000;
    public const uint OymMaxRepeatTime = 90000;
    public const string IpAddress = "192.168.1.1";
    public const int Port = 1234;

    /// <summary>
    /// The battery levels fall in equal 0.15 steps: 3.92, 3.77, 3.62 and 3.47. They are decimal, so
    /// comparing them with a float or double reading needs an explicit cast.
    /// </summary>
    public static readonly decimal BatVolt75 = 3.92m;
    public static readonly decimal BatVolt50 = 3.77m;
    public static readonly decimal BatVolt25 = 3.62m;
    public static readonly decimal BatVolt5  = 3.47m;
}
