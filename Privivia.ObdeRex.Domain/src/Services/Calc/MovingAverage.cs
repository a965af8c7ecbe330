/*
 * Averages a stream of samples over the last N values with a fixed-size ring buffer, and also
 * averages a whole array in one pass with a sliding window sum. The float and double versions keep
 * separate buffers but share one write index, so an instance should be fed only floats or only
 * doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services.Calc;

[Serializable]
public class MovingAverage : IDisposable
{
    // ReSharper disable once InconsistentNaming
    #region Private variables and members

    /// <summary>
    /// The Averaging array of floats
    /// </summary>
    private float[] _averagingAryf;

    /// <summary>
    /// The Averaging array of doubles
    /// </summary>
    private double[] _averagingAryd;

    /// <summary>
    /// The number of points over which to average
    /// </summary>
    private int _noOfPoints;

    /// <summary>
    /// The index
    /// </summary>
    private int _index;

    #endregion Private variables and members

    public int NoOfPoints
    {
        get => _noOfPoints;
        set
        {
            if (value == _noOfPoints)
            {
                return;
            }

            _noOfPoints = value;
            if (_noOfPoints > 1)
            {
                _averagingAryf = new float[_noOfPoints];
                _averagingAryd = new double[_noOfPoints];
            }

            _index = 0;
        }
    }

    public int Id;

    public MovingAverage(int noOfPoints)
    {
        _noOfPoints = noOfPoints;

        // With fewer than two points no buffers are made, and the update methods return their
        // input unchanged.
        if (_noOfPoints > 1)
        {
            _averagingAryf = new float[_noOfPoints];
            _averagingAryd = new double[_noOfPoints];
            _index = 0;
        }
        
        Id = -1;
    }

    /// <summary>
    /// Writes the value over the oldest slot and averages the whole buffer, so empty slots count as
    /// zeros until it fills: with 4 points, a first value of 8 returns 2.
    /// </summary>
    public float UpdateMovingAverage(float value)
    {
        if (_noOfPoints < 2)
        {
            return value;
        }

        if (_index == _noOfPoints)
        {
            _index = 0;
        }

        _averagingAryf[_index] = value;
        _index++;
        return _averagingAryf.Average();
    }

    public double UpdateMovingAverage(double value)
    {
        if (_noOfPoints < 2)
        {
            return value;
        }

        if (_index == _noOfPoints)
        {
            _index = 0;
        }

        _averagingAryd[_index] = value;
        _index++;
        return _averagingAryd.Average();
    }

    /// <summary>
    /// Keeps a running sum, subtracting the value that leaves the window, and returns values.Length
    /// - windowSize + 1 averages: [1,2,3,4] with window 2 gives [1.5, 2.5, 3.5].
    /// </summary>
    public static List<double> CalculateMovingAverage(double[] values, int windowSize)
    {
        if (windowSize <= 0 || values.Length < windowSize)
        {
            throw new ArgumentException("Invalid window size.");
        }

        var windDiff = new List<double>();
        double currentSum = 0;

        for (int i = 0; i < values.Length; i++)
        {
            currentSum += values[i];

            if (i >= windowSize)
            {
                currentSum -= values[i - windowSize];
            }

            if (i >= windowSize - 1)
            {
                windDiff.Add(currentSum / windowSize);
            }
        }

        return windDiff;
    }
    
    public void Dispose()
    {
        if (_averagingAryf != null)
            Array.Clear(_averagingAryf, 0, _averagingAryf.Length);
        if (_averagingAryd != null)
            Array.Clear(_averagingAryd, 0, _averagingAryd.Length);
        Id = -1;
    }
}
