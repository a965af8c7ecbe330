/*
 * Fits a force-velocity profile and a load-velocity profile from two point lists when constructed,
 * and exposes the fit quality, plotted curves and, for the FV type, power and one-repetition-max
 * results. The value from the force fit is inserted as an extra point at the head of the load list
 * for the load fit. It is removed again, so the caller's list normally ends unchanged.
 */
using System.Collections.Generic;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Services.Calc;

public class ForceVelocityObj
{
    private List<Point> _pointsF;
    private List<Point> _pointsL;
    public double MaxPower { get; set; }
    public double MaxPowExtLoad { get; set; }
    public double MaxPowTotLoad { get; set; }
    public double PowRatio { get; set; }
    public double OneRipMaxExtLoad { get; set; }
    public double OneRipMaxTotLoad { get; set; }
    public double LoadRatio { get; set; }
    public double SSFactor { get; set; }
    public double CorrelCoeff { get; set; }
    public List<Point> CoordsF { get; set; }
    public List<Point> CoordsP { get; set; }
    private ForceVelocityTypes _fvType;
    private float _weight;
    private int _percentage;
    public double[] ForceCoeffs { get; set; }
    public double[] LoadCoeffs { get; set; }

    public ForceVelocityObj(List<Point> pointsF, 
        List<Point> pointsL, 
        ForceVelocityTypes fvType,
        float weight = 0f, int percentage = 0)
    {
        _pointsF = pointsF;
        _pointsL = pointsL;
        _fvType = fvType;
        _weight = weight;
        _percentage = percentage;
        CalculateFv();
    }

    private void CalculateFv()
    {
        double[] fCoeffs, lCoeffs;
        double coeffF;
        // The returned value is reused twice: as the X of a Y = 0 point added to the load fit, and
        // as an input to every curve and one-repetition-max call below.
        double fO = ForceVelocity.CalculateCoeffsF(_pointsF,
            out fCoeffs, out coeffF);
        _pointsL.Insert(0,
            new Point(fO, 0));
        ForceVelocity.CalculateCoeffsL(_pointsL, out lCoeffs);
        // The correlation reported is the fourth coefficient of the force fit.
        double correlCoeff = fCoeffs[3];
        _pointsL.RemoveAt(0);
        SSFactor = coeffF;
        CorrelCoeff = correlCoeff;
        CoordsF = ForceVelocity.CalculatePoints(fCoeffs, fO);
        CoordsP = ForceVelocity.CalculatePointsP(fCoeffs, fO);

        // Only the FV type keeps the coefficients and computes loads; PowRatio and LoadRatio
        // divide by _weight, which defaults to 0.
        if (_fvType == ForceVelocityTypes.FV)
        {
            double lOEx, lOTot, oneRmExt, oneRmTot, rmPowerToBw;
            ForceCoeffs = fCoeffs;
            LoadCoeffs = lCoeffs;
            ForceVelocity.OneRepMax(fCoeffs, lCoeffs, fO, out lOEx, out lOTot,
                _weight, _percentage, out oneRmTot, out oneRmExt, out rmPowerToBw);

            MaxPower = rmPowerToBw;
            MaxPowExtLoad = lOEx;
            MaxPowTotLoad = lOTot;
            PowRatio = rmPowerToBw / _weight;
            OneRipMaxExtLoad = oneRmExt;
            OneRipMaxTotLoad = oneRmTot;
            LoadRatio = oneRmTot / _weight;
        }
    }
}
