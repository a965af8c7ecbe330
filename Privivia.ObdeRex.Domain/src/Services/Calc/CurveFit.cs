/*
 * Fits sampled data with a straight line or a quadratic. Line fits accumulate Σx, Σy, Σxy and Σx²
 * and turn them into an intercept and a slope. Quadratic fits accumulate power sums, solve the 3×3
 * normal equations by Cramer's rule through Deter, and add a fit-quality value computed from the
 * residuals. Calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Services.Calc;

public static class CurveFit
{
	/// <summary>
	/// 第一種演算法，最佳逼近直線
	/// </summary>
	/// <param name="points">全部點</param>
	/// <returns>double[0]、[1] 是一、二次係數</returns>
	public static double[] BestFit(ICollection<Point> points)
	{
		var sumx = 0.0;
		var sumy = 0.0;
		var sumxy = 0.0;
		var sumxx = 0.0;

		double a;
		double b;

		foreach (var point in points)
		{
			sumx += point.X;
			sumy += point.Y;
			sumxy += point.X * point.Y;
			sumxx += point.X * point.X;
		}

		// Slope is b/a and intercept is (Σx²Σy − ΣxΣxy)/n/a, returned at index 0 and 1. Example:
		// (0,1),(1,3),(2,5) give a=2 and b=4, so slope 2 and intercept 1. Equal x values or an
		// empty set make a zero, giving infinity or NaN rather than an exception.
		a = (sumxx - Math.Pow(sumx, 2) / points.Count);
		b = (sumxy - sumx * sumy / points.Count);

		return new[] { (sumxx * sumy - sumx * sumxy) / points.Count / a, b / a };
	}

	/// <summary>
	/// x is i × interval over the first count entries of y, which must hold at least that many
	/// values.
	/// </summary>
	public static double[] BestFitAry(float[] y, double interval, int count)
	{

		var sumx = 0.0;
		var sumy = 0.0;
		var sumxy = 0.0;
		var sumxx = 0.0;

		double a;
		double b;

		for (var i = 0; i < count; i++)
		{
			sumx += i * interval;
			sumy += y[i];
			sumxy += i * interval * y[i];
			sumxx += i * interval * i * interval;
		}

		a = (sumxx - Math.Pow(sumx, 2) / count);
		b = (sumxy - sumx * sumy / count);

		return new[] { (sumxx * sumy - sumx * sumxy) / count / a, b / a };
	}
	/// <summary>
	/// 第二種演算法，最小二乘法
	/// </summary>
	/// <returns>double[0]、[1]、[2] 是一、二、三次係數，double[3]是相關係數γ</returns>
	public static double[] LeastSquare(ICollection<Point> points)
	{
		var coefficients = new double[4];
		var sumx = 0.0;
		var sumy = 0.0;
		var sumxy = 0.0;
		var sumxx = 0.0;
		var sumyy = 0.0;
		var sumxxx = 0.0;
		var sumxxxx = 0.0;
		var sumxxy = 0.0;

		foreach (Point point in points)
		{
			var xx = Math.Pow(point.X, 2);
			sumx += point.X;
			sumy += point.Y;
			sumxy += point.X * point.Y;
			sumxx += xx;
			sumyy += Math.Pow(point.Y, 2);
			sumxxx += point.X * xx;
			sumxxxx += Math.Pow(xx, 2);
			sumxxy += xx * point.Y;
		}
		double[,] matrix ={{points.Count   ,sumx, sumxx},
							{sumx           ,sumxx, sumxxx},
							{sumxx          ,sumxxx,sumxxxx}};
		double[,] matrix2 ={{points.Count,sumx, sumxx},
							 {sumx      ,sumxx, sumxxx},
							 {sumxx     ,sumxxx,sumxxxx}};
		double[] c = { sumy, sumxy, sumxxy };
		var deter = Deter(matrix2);
		// An exactly zero determinant has no unique solution, so null is returned.
		if (deter == 0)
			return null;
		// Each pass puts c in column i and restores column i−1 from the untouched matrix, so
		// coefficients[0..2] become the constant, linear and quadratic coefficients.
		for (var i = 0; i < 3; i++)
		{
			for (var j = 0; j < 3; j++)
			{
				matrix2[j, i] = c[j];
				if (i > 0)
					matrix2[j, i - 1] = matrix[j, i - 1];
			}
			coefficients[i] = Deter(matrix2) / deter;
		}

		double ss = 0;
		foreach (Point point in points)
		{
			var yy = coefficients[0] + coefficients[1] * point.X + coefficients[2] * Math.Pow(point.X, 2);
			ss += Math.Pow(point.Y - yy, 2);
		}
		// sqrt(1 − SSres/SStot), with SStot = Σy² − (Σy)²/n: this is 1 for a perfect fit and NaN
		// when all y are equal.
		var gamma = Math.Sqrt(1 - ss / (sumyy - Math.Pow(sumy, 2) / points.Count));
		coefficients[3] = gamma;

		return coefficients;

	}
	/// <summary>
	/// Length comes from yVal, so xVal needs at least as many entries.
	/// </summary>
	public static double[] LeastSquare(double[] xVal, double[] yVal)
	{
		var coefficients = new double[4];
		var length = yVal.Length;
		double sumx = 0;
		double sumy = 0;
		double sumxy = 0;
		double sumxx = 0;
		double sumyy = 0;
		double sumxxx = 0;
		double sumxxxx = 0;
		double sumxxy = 0;
		for (var i = 0; i < length; i++)
		{
			var xx = Math.Pow(xVal[i], 2);
			sumx += xVal[i];
			sumy += yVal[i];
			sumxy += xVal[i] * yVal[i];
			sumxx += xx;
			sumyy += Math.Pow(yVal[i], 2);
			sumxxx += xVal[i] * xx;
			sumxxxx += Math.Pow(xx, 2);
			sumxxy += xx * yVal[i];
		}
		double[,] matrix ={{length    ,sumx, sumxx},
							{sumx           ,sumxx, sumxxx},
							{sumxx          ,sumxxx,sumxxxx}};
		double[,] matrix2 ={{length,sumx, sumxx},
							 {sumx      ,sumxx, sumxxx},
							 {sumxx     ,sumxxx,sumxxxx}};
		double[] c = { sumy, sumxy, sumxxy };
		var deter = Deter(matrix2);
		if (deter == 0)
			return null;
		for (var i = 0; i < 3; i++)
		{
			for (var j = 0; j < 3; j++)
			{
				matrix2[j, i] = c[j];
				if (i > 0)
					matrix2[j, i - 1] = matrix[j, i - 1];
			}
			coefficients[i] = Deter(matrix2) / deter;
		}

		double ss = 0;

		for (var i = 0; i < length; i++)
		{
			var yy = coefficients[0] + coefficients[1] * xVal[i] + coefficients[2] * Math.Pow(xVal[i], 2);
			ss += Math.Pow(yVal[i] - yy, 2);
		}

		var gamma = Math.Sqrt(1 - ss / (sumyy - Math.Pow(sumy, 2) / length));
		coefficients[3] = gamma;

		return coefficients;
	}

	/// <summary>
	/// 3×3 determinant by cofactor expansion along the first row.
	/// </summary>
	private static double Deter(double[,] b) => b[0, 0] * (b[1, 1] * b[2, 2] - b[2, 1] * b[1, 2]) - b[0, 1] * (b[1, 0] * b[2, 2] - b[2, 0] * b[1, 2]) + b[0, 2] * (b[1, 0] * b[2, 1] - b[2, 0] * b[1, 1]);
}
