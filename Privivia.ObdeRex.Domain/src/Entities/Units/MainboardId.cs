/*
 * Unit kinds by MseId (Constants MSE_*, data block layout) and the mainboards compared by id;
 * Dummy is the MseId of a Basic board, which with mainboard 0 is a bootloader.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum MainboardId
    {
        Basic = Constants.MB_SDI01,
        Ergobike = Constants.MSE_ENC_01,
        Flexibench = Constants.MSE_FCS_01,
        Rom = Constants.MSE_FPL_01,
        Ecu = Constants.MSE_IMU_01,
        Ergosensor = Constants.MSE_EMG_01,
        Ergoswitch = Constants.MSE_EGM_01,
        Average = Constants.MSE_TJP_01,
        Ballistic = Constants.MSE_TPC_01,
        Lactat = Constants.MSE_TTG_01,
        PlacementController = Constants.MSE_TAP_01,
        Pico = Constants.MSE_DFG_01,
        Emg = Constants.MSE_LAZ_01,
        Logiclink = Constants.MSE_FCW_01,
        IonDrive = Constants.MSE_SST_01,
        Dummy = Constants.MSE_BASIC,
        Dsu = Constants.MSE_BASIC_DSU
    }
}
