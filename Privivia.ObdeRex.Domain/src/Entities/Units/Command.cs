/*
 * Command codes of the MlNet blocks, from Constants (CMD_*): requests below 128, replies are the
 * request plus CMD_REP_OFFSET.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Each member takes its value from a Constants field, so the numbers follow Constants; a
    /// received code that matches no constant here still casts to Command but equals no member.
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// Ack, Unknown, SeeWincVersion and ProductionData use CMD_REP_ constants, so they are
        /// reply codes, not requests.
        /// </summary>
        Ack = Constants.CMD_REP_ACK,
        KeepAlive = Constants.CMD_KEEPALIVE_MPU,
        StatusRequest = Constants.CMD_REQ_STATUS,
        Address = Constants.CMD_REQ_SETADDRESS,
        SetRecording = Constants.CMD_REQ_ACTION,
        Align = Constants.CMD_REQ_DSUSTATUS,
        GotoBootloader = Constants.CMD_GOTO_BOOTLOADER,
        ExitBootloader = Constants.CMD_EXIT_BOOTLOADER,
        RequestData = Constants.CMD_REQ_DATA,
        Calibrate = Constants.CMD_SND_CALIB,
        RequestCalibrationData = Constants.CMD_REQ_CALIB,
        Unknown = Constants.CMD_REP_UNKNOWNCMD,
        SeeWincVersion = Constants.CMD_REP_WINC_FLASHVER,
        ProductionData = Constants.CMD_REP_PROD_DATA
    }
}
