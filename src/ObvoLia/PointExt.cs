/*
 * Gives the scalar projection of a Revit vector onto another vector's direction.
 */
using System;

namespace ObvoLia
{
	public static class PointExt
	{
		static public Double Projection(this Autodesk.Revit.DB.XYZ vector, Autodesk.Revit.DB.XYZ other)
		{
			return vector.DotProduct(other) / other.GetLength();
		}
	}
}
