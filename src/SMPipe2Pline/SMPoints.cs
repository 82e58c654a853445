/*
 * Plan-view point helpers: Angle gives the X-Y direction between two points using Atan2, and Polar
 * offsets a point in X-Y while keeping its Z.
 */
using System;
using Autodesk.AutoCAD.Geometry;

namespace VellaVo.SMPipe2Pline
{
    class SMPoints
    {
        public static double Angle(Point3d from, Point3d to)
        {
            // plan angle from the X axis, radians
            return (Math.Atan2(to.Y - from.Y, to.X - from.X));
        }

        public static Point3d Polar(Point3d point, double angle, double distance)
        {
            return (new Point3d(point.X + distance * Math.Cos(angle), point.Y + distance * Math.Sin(angle), point.Z));
        }
    }
}
