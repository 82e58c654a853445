/*
 * Plan-geometry arithmetic for arcs: a tolerance comparison, the circle through three points, the
 * counter-clockwise angle between two directions, and the bulge of an arc from its sweep.
 */
using System;
using Autodesk.AutoCAD.Geometry;

namespace VellaVo.SMPipe2Pline
{
    class SMMath
    {
        public struct Arc3Pnts
        {
            public Point3d stPnt;   // start of the arc, counter-clockwise
            public Point3d edPnt;   // end of the arc, counter-clockwise
            public Point3d radPnt;  // centre of the arc
        }

        public struct Arc2Bulge
        {
            public double bulge;
        }

        public static bool smEqual(double a, double b, double tolerance)
        {
            return (Math.Abs(a - b) <= tolerance);
        }

        /// <summary>
        /// The centre comes from the circumcentre formula and takes its Z from the middle point.
        /// The start and end are ordered so the arc always runs counter-clockwise from stPnt to
        /// edPnt.
        /// </summary>
        public static Arc3Pnts smArc3Pnts(Point3d p1, Point3d p2, Point3d p3)
        {
            // arc through three points in plan; twice the signed area is positive when they turn counter-clockwise
            double area2 = 2 * (p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y));
            double s1 = p1.X * p1.X + p1.Y * p1.Y;
            double s2 = p2.X * p2.X + p2.Y * p2.Y;
            double s3 = p3.X * p3.X + p3.Y * p3.Y;

            Arc3Pnts arc = new Arc3Pnts();
            arc.radPnt = new Point3d((s1 * (p2.Y - p3.Y) + s2 * (p3.Y - p1.Y) + s3 * (p1.Y - p2.Y)) / area2,
                                     (s1 * (p3.X - p2.X) + s2 * (p1.X - p3.X) + s3 * (p2.X - p1.X)) / area2, p2.Z);
            if (area2 > 0)
            {
                arc.stPnt = p1;
                arc.edPnt = p3;
            }
            else                    // clockwise: the arc runs from p3 to p1
            {
                arc.stPnt = p3;
                arc.edPnt = p1;
            }
            return (arc);
        }

        /// <summary>
        /// C#'s % keeps the sign of the dividend, so a negative remainder gets 2π added. For
        /// example, going from 350° to 10° in radians gives 20°, not -340°.
        /// </summary>
        public static double AATR(double angle1, double angle2)
        {
            // counter-clockwise angle from angle1 to angle2, in [0, 2*pi)
            double angle = (angle2 - angle1) % (2 * Math.PI);
            if (angle < 0) angle += 2 * Math.PI;
            return (angle);
        }

        public static Arc2Bulge smArc2Bulge(double startAngle, double endAngle, Point3d centre, double radius)
        {
            Arc2Bulge res = new Arc2Bulge();
            // The bulge is the tangent of a quarter of the sweep: a quarter circle gives tan(π/8)
            // ≈ 0.414, and a half circle gives 1.
            res.bulge = Math.Tan(AATR(startAngle, endAngle) / 4);
            return (res);
        }
    }
}
